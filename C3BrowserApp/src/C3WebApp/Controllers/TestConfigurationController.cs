/*
 * Serves the HTTP endpoints under api/TestConfiguration. A browser front end uses them to choose
 * compliance test cases, run them, and drive coil-optimum, FOD, signal-capture, capability-read
 * and certificate-read sessions on the tester. The controller's only instance field is a reference
 * to the shared property bag. All other state lives in static fields of QIHelper, ModuleHelper,
 * ControllerHelper and FWAppObj.FWHost, so a value set by one request is seen by later requests.
 * Long operations come in pairs: a start endpoint resets plots and data and marks the host BUSY,
 * and a matching stop endpoint stops the named tester service and returns the host to INITIALIZED.
 * GetTestCaseList builds the selection tree the user picks from. PostTestListToExecute narrows
 * ModuleHelper.AllMoiTestList to the picked names before handing it to the engine.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using C3WebApp.Models;

using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Http;

using AppFrameWork;
using AppFrameWork.C3MoiConfigurations;

using QiDataModel;
using QiDataModel.QITestCases;

using C3BrowserApp.Controllers;
using C3BrowserApp.Models;
using C3WebApp.Helpers;

using TeldeVio;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using TelroTra;
using Newtonsoft.Json;

namespace C3WebApp.Controllers
{
    /// <summary>
    /// The route template resolves to api/TestConfiguration followed by each action's own route, so
    /// GetTestCaseList is reached at api/TestConfiguration/GetTestCaseList/{powerProfile}. The CORS
    /// policy named MyPolicy applies to every action. Because of [ApiController], complex
    /// parameters such as CoilOptimumModel or FodStartExecutionModel are bound from the JSON
    /// request body even where [FromBody] is not written.
    /// </summary>
    [EnableCors("MyPolicy")]
    [Route("api/[controller]")]
    [ApiController]
    public class TestConfigurationController : ControllerBase
    {
        /// <summary>
        /// All controller instances share one property bag, so settings written here are seen by
        /// every request.
        /// </summary>
        private readonly PropertyBag _propertyBag = ControllerHelper.PropertyBag;

        /// <summary>
        /// Returns a list of root nodes, one per spec version that has at least one visible test.
        /// Each root holds mode or group nodes, and those hold leaf test nodes. Which modes appear
        /// depends on ShouldMoiBeAdded, and so on the stored certification, not on the route value.
        /// The powerProfile value filters only the V1.3 section. The 1.2.4, 1.3.3 and both PPDE
        /// sections ignore it.
        /// </summary>
        [HttpGet("GetTestCaseList/{powerProfile}")]
        public ActionResult<List<TestSelectionNode>> GetTestCaseList(string powerProfile)
        {
            // Each profile string maps to its own single-profile value plus every combined profile
            // that includes it. For example, "EPP" gives EPP_Only, BPP_EPP, EPP_EPP5 and
            // BPP_EPP_EPP5, so a test marked BPP_EPP shows under both "BPP" and "EPP". The
            // comparison is an exact, case-sensitive string match, so "bpp" matches none of the
            // branches.
            List<SupportedPowerProfile> FilterList = new List<SupportedPowerProfile>();

            if (powerProfile == "BPP")
            {
                FilterList.Add(SupportedPowerProfile.BPP_Only);
                FilterList.Add(SupportedPowerProfile.BPP_EPP);
                FilterList.Add(SupportedPowerProfile.BPP_EPP5);
                FilterList.Add(SupportedPowerProfile.BPP_EPP_EPP5);
            }
            else if (powerProfile == "EPP")
            {
                FilterList.Add(SupportedPowerProfile.EPP_Only);
                FilterList.Add(SupportedPowerProfile.BPP_EPP);
                FilterList.Add(SupportedPowerProfile.EPP_EPP5);
                FilterList.Add(SupportedPowerProfile.BPP_EPP_EPP5);
            }
            else if (powerProfile == "EPP5")
            {
                FilterList.Add(SupportedPowerProfile.EPP5_Only);
                FilterList.Add(SupportedPowerProfile.BPP_EPP5);
                FilterList.Add(SupportedPowerProfile.EPP_EPP5);
                FilterList.Add(SupportedPowerProfile.BPP_EPP_EPP5);
            }

            // Roots are appended in a fixed order as the sections below run: V1.2.4, V1.3, V1.3.3,
            // PPDE V1.1, then PPDE V2.0. The returned list keeps that order.
            List<TestSelectionNode> _testSelectionNodes = new List<TestSelectionNode>();
            // All five per-version dictionaries start out empty. The INITIALIZED branch replaces a
            // dictionary only when its license check passes. The cached branch fills them in place
            // from AllMoiTestList.
            Dictionary<QIAppMode, List<TestCaseDetails>> AllMoiList_V1_2_4 = new Dictionary<QIAppMode, List<TestCaseDetails>>();
            Dictionary<QIAppMode, List<TestCaseDetails>> AllMoiList_V1_3 = new Dictionary<QIAppMode, List<TestCaseDetails>>();
            Dictionary<QIAppMode, List<TestCaseDetails>> AllMoiList_V1_3_3 = new Dictionary<QIAppMode, List<TestCaseDetails>>();
            Dictionary<QIAppMode, List<TestCaseDetails>> AllMoiList_PPDE_1_1 = new Dictionary<QIAppMode, List<TestCaseDetails>>();
            Dictionary<QIAppMode, List<TestCaseDetails>> AllMoiList_Ppde_2_0 = new Dictionary<QIAppMode, List<TestCaseDetails>>();

            // Each version's list is loaded only if a matching license is valid. Otherwise it
            // stays empty and its root node is left out of the tree.
            if (FWAppObj.FWHost.HostState == HostState.INITIALIZED)
            {
                // For V1.2.4
                if (QIHelper.IsLicenseValid(C3_hardwareLicense.QI_V1_2_4_BPP) || QIHelper.IsLicenseValid(C3_hardwareLicense.QI_V1_2_4_EPP))
                    AllMoiList_V1_2_4 = ModuleHelper.Get_All_C3Tests(true);
                // Each version count is reset before summing, so repeated calls do not accumulate.
                // An unlicensed version reports zero.
                ModuleHelper.TotalTestCaseCount = 0;
                // TotalTestCaseCount becomes the number of 1.2.4 tests summed over all modes in
                // the loaded list. For example, two modes with 12 and 8 tests give 20. Modes
                // hidden later by ShouldMoiBeAdded are still counted here.
                foreach (var kvpair in AllMoiList_V1_2_4)
                    ModuleHelper.TotalTestCaseCount += kvpair.Value.Count;

                // For V1.3
                if (QIHelper.IsLicenseValid(C3_hardwareLicense.QI_V1_3_BPP) || QIHelper.IsLicenseValid(C3_hardwareLicense.EPDE_1_1) || QIHelper.IsLicenseValid(C3_hardwareLicense.PTC_1_3_3))
                    AllMoiList_V1_3 = ModuleHelper.Get_All_C3Tests_V1_3(true);
                // The V1.3 count is computed the same way as the 1.2.4 one. The V1.3.3 load below
                // is gated by the same three licenses as the V1.3 load above, so the two lists are
                // loaded together or not at all.
                ModuleHelper.TotalTestCaseCountV13 = 0;
                foreach (var kvpair in AllMoiList_V1_3)
                    ModuleHelper.TotalTestCaseCountV13 += kvpair.Value.Count;


                // For V1.3.3 
                if (QIHelper.IsLicenseValid(C3_hardwareLicense.QI_V1_3_BPP) || QIHelper.IsLicenseValid(C3_hardwareLicense.EPDE_1_1) || QIHelper.IsLicenseValid(C3_hardwareLicense.PTC_1_3_3))
                    AllMoiList_V1_3_3 = ModuleHelper.Get_All_C3Tests_V1_3_3(true);
                ModuleHelper.TotalTestCaseCountV133 = 0;
                foreach (var kvpair in AllMoiList_V1_3_3)
                    ModuleHelper.TotalTestCaseCountV133 += kvpair.Value.Count;

                // For PPDE
                if (QIHelper.IsLicenseValid(C3_hardwareLicense.Quavilor_V1_1_PPDE))
                    AllMoiList_PPDE_1_1 = ModuleHelper.Get_All_PpdeTests(true);
                ModuleHelper.TotalTestCaseCountPpdeV11 = 0;
                foreach (var kvpair in AllMoiList_PPDE_1_1)
                    ModuleHelper.TotalTestCaseCountPpdeV11 += kvpair.Value.Count;

                // PPDE V2.0 is gated by its own license, separate from the PPDE V1.1 license
                // above. Either PPDE section can therefore appear without the other.
                if (QIHelper.IsLicenseValid(C3_hardwareLicense.Quavilor_PPDE_V2_0))
                    AllMoiList_Ppde_2_0 = ModuleHelper.Get_All_Ppde_2_0Tests(true);
                ModuleHelper.TotalTestCaseCountPpdeV2_0 = 0;
                foreach (var kvpair in AllMoiList_Ppde_2_0)
                    ModuleHelper.TotalTestCaseCountPpdeV2_0 += kvpair.Value.Count;
            }
            else
            {
                // In this branch none of the Total counts are touched, so they keep whatever the
                // last INITIALIZED call left. A cached mode that matches none of the conditions
                // below is dropped from the tree. Each key comes from one dictionary, so each
                // bucket's Add sees a given mode at most once.
                foreach (var kvpair in ModuleHelper.AllMoiTestList)
                {
                    // When the host is not initialized, the tree is built from the last cached
                    // AllMoiTestList instead of the license-gated loaders. The mode is sorted into
                    // its version bucket by value. The range checks rely on the numeric order of
                    // the QIAppMode members, so reordering that enum changes which bucket a mode
                    // lands in.
                    if (kvpair.Key == QIAppMode.APP_ALL_V1_2_Only_1F_TX ||
                        kvpair.Key == QIAppMode.APP_MOI_CERTIFIED_MODE ||
                        kvpair.Key == QIAppMode.APP_MOI_1_2_4_PTRX_BEACON_MODE ||
                        kvpair.Key == QIAppMode.V_1_2_4)
                        AllMoiList_V1_2_4.Add(kvpair.Key, kvpair.Value);
                    else if (kvpair.Key == QIAppMode.Quavilor_PPDE)
                        AllMoiList_PPDE_1_1.Add(kvpair.Key, kvpair.Value);
                    else if (kvpair.Key == QIAppMode.Quavilor_PPDE_2_0)
                        AllMoiList_Ppde_2_0.Add(kvpair.Key, kvpair.Value);
                    else if (kvpair.Key == QIAppMode.V_1_3 ||
                        (kvpair.Key >= QIAppMode.APP_PTC_1_3_ALL_MODE && kvpair.Key <= QIAppMode.APP_CTS_V1_3_COMMON))
                        AllMoiList_V1_3.Add(kvpair.Key, kvpair.Value);
                    else if (kvpair.Key == QIAppMode.V_1_3_3 ||
                        (kvpair.Key >= QIAppMode.APP_STATIC_LD_1_3_ALL_MODE && kvpair.Key <= QIAppMode.APP_STATIC_LD_1_3_COMMON))
                        AllMoiList_V1_3_3.Add(kvpair.Key, kvpair.Value);
                }
            }


            // Collects one node per visible 1.2.4 mode. Nodes are added in the order the
            // dictionary yields its keys.
            List<TestSelectionNode> ChildrenofMoiNodeV1_2_4 = new List<TestSelectionNode>();
            if (AllMoiList_V1_2_4 != null)
            {
                // These locks are on dictionaries created in this call or returned by the loaders.
                // They only exclude other code that locks the same objects.
                lock (AllMoiList_V1_2_4)
                {
                    // Even a licensed, non-empty list can give no nodes here, because a mode
                    // passes only when ShouldMoiBeAdded accepts it under the stored certification.
                    // For example, with V_1_3 stored, every 1.2.4 mode outside the V1.3 range is
                    // skipped.
                    foreach (QIAppMode key in AllMoiList_V1_2_4.Keys)
                    {
                        if (ShouldMoiBeAdded(key))
                        {
                            List<TestSelectionNode> MoiTestList = new List<TestSelectionNode>();

                            // Each leaf uses DisplayName as both Key and Title. TestNotification
                            // is set only when the result object carries one other than None.
                            // Otherwise the node keeps its default value for that property.
                            foreach (TestCaseDetails TestDetail in AllMoiList_V1_2_4[key])
                            {
                                TestSelectionNode _testSelectionNode = new TestSelectionNode();
                                _testSelectionNode.Key = TestDetail.DisplayName;
                                _testSelectionNode.Title = TestDetail.DisplayName;
                                if (TestDetail.TestResultObject.Testnotification != TestNotification.None)
                                    _testSelectionNode.TestNotification = TestDetail.TestResultObject.Testnotification.ToString();

                                MoiTestList.Add(_testSelectionNode);
                            }

                            // A mode with no tests produces no node. A version with no mode nodes
                            // produces no root.
                            if (MoiTestList.Count > 0)
                            {
                                string notification = "";
                                // Only these two 1.2.4 modes carry the "Certified" badge.
                                if (key == QIAppMode.APP_ALL_V1_2_Only_1F_TX || key == QIAppMode.APP_MOI_CERTIFIED_MODE)
                                    notification = "Certified";

                                // Mode nodes take the enum member's description as both key and
                                // title, so the text shown is whatever description attribute that
                                // QIAppMode member has.
                                TestSelectionNode MoiNode = new TestSelectionNode
                                {
                                    Key = EnumHelper.GetEnumDescription(key),
                                    Title = EnumHelper.GetEnumDescription(key),
                                    TestNotification = notification,
                                    Children = MoiTestList
                                };
                                ChildrenofMoiNodeV1_2_4.Add(MoiNode);
                            }

                        }
                    }

                }
                // The root object is created either way, but it is added to the result only when
                // at least one mode node was built. A version with no visible tests leaves no
                // empty root behind.
                TestSelectionNode RootNodeV1_2_4 = new TestSelectionNode();
                if (ChildrenofMoiNodeV1_2_4.Count > 0)
                {
                    RootNodeV1_2_4.Key = "Power Transmitter Compliance Test Cases V1.2.4";
                    RootNodeV1_2_4.Title = "Power Transmitter Compliance Test Cases V1.2.4";
                    RootNodeV1_2_4.Children = ChildrenofMoiNodeV1_2_4;

                    _testSelectionNodes.Add(RootNodeV1_2_4);
                }
            }

            // The same child list variable is reused for each version. It must be replaced with a
            // new list before each section, because the previous root node still holds the old
            // list.
            ChildrenofMoiNodeV1_2_4 = new List<TestSelectionNode>();
            // Unlike the other versions, V1.3 tests from every visible mode are merged into one
            // list and regrouped by V13_CTS_TestGroup. Under this root the tree therefore shows
            // test groups, not modes, and the source mode of each test is not visible.
            if (AllMoiList_V1_3 != null)
            {
                lock (AllMoiList_V1_3)
                {
                    List<TestCaseDetails> combinedV1_3Moitest = new List<TestCaseDetails>();
                    foreach (QIAppMode key in AllMoiList_V1_3.Keys)
                    {
                        if (ShouldMoiBeAdded(key))
                        {
                            combinedV1_3Moitest.AddRange(AllMoiList_V1_3[key]);
                        }
                    }
                    // allV13tests holds ComplianceTestEnum names in declaration order, and each
                    // test's sort key is the position of its TestId in it. For example, tests at
                    // positions 7 and 3 compare as 7 - 3 = 4, a positive result, so the test at
                    // position 3 comes first.
                    List<string> allV13tests = Enum.GetNames(typeof(ComplianceTestEnum)).ToList();
                    // Orders the combined V1.3 tests by where each TestId is declared in
                    // ComplianceTestEnum, not by source mode. A TestId that is not a name in that
                    // enum gets index -1, so it sorts ahead of every known test.
                    combinedV1_3Moitest.Sort((x, y) => allV13tests.IndexOf(x.TestId) - allV13tests.IndexOf(y.TestId));

                    // filterV13Testcases splits the sorted list into test groups. Group nodes
                    // below follow the order in which the returned dictionary yields its entries,
                    // and tests inside a group keep the order of the list passed in.
                    Dictionary<V13_CTS_TestGroup, List<TestCaseDetails>> V13_MoiList = ModuleHelper.filterV13Testcases(combinedV1_3Moitest);
                    List<string> v13_CTS_Groups = System.Enum.GetNames(typeof(V13_CTS_TestGroup)).ToList();

                    foreach (KeyValuePair<V13_CTS_TestGroup, List<TestCaseDetails>> TemporaryList in V13_MoiList)
                    {
                        List<TestSelectionNode> temporarychildrenofMoiNode = new List<TestSelectionNode>();
                        List<TestCaseDetails> tempTestList = TemporaryList.Value;

                        foreach (var temporaryTestDetail in tempTestList)
                        {
                            TestSelectionNode _testSelectionNode = new TestSelectionNode();
                            _testSelectionNode.Key = temporaryTestDetail.DisplayName;
                            _testSelectionNode.Title = temporaryTestDetail.DisplayName;
                            if (temporaryTestDetail.TestResultObject.Testnotification != TestNotification.None)
                                _testSelectionNode.TestNotification = temporaryTestDetail.TestResultObject.Testnotification.ToString();

                            // Only V1.3 leaves carry the coil type as an additional tag. Leaves in
                            // the other four sections leave AdditionalTags untouched.
                            _testSelectionNode.AdditionalTags.Add(temporaryTestDetail.TestResultObject.TestCoilType.ToString());

                            // V1.3 tests are the only ones filtered by power profile. A profile
                            // string other than "BPP", "EPP" or "EPP5" leaves FilterList empty, so
                            // every V1.3 group drops out.
                            if (FilterList.Contains(temporaryTestDetail.TestResultObject.iSupportProfile))
                                temporarychildrenofMoiNode.Add(_testSelectionNode);
                        }
                        // A group whose tests all fail the profile filter gets no node. For
                        // example, under "BPP" a group holding only EPP_Only and EPP5_Only tests
                        // disappears from the tree.
                        if (temporarychildrenofMoiNode.Count > 0)
                        {
                            // The group key is turned into its member name and parsed back to
                            // V13_CTS_TestGroup, which yields the same group value. Its
                            // description then becomes both key and title of the group node.
                            TestSelectionNode temporaryMoiNode = new TestSelectionNode
                            {
                                Key = EnumHelper.GetEnumDescription((V13_CTS_TestGroup)Enum.Parse(typeof(V13_CTS_TestGroup), TemporaryList.Key.ToString())),
                                Title = EnumHelper.GetEnumDescription((V13_CTS_TestGroup)Enum.Parse(typeof(V13_CTS_TestGroup), TemporaryList.Key.ToString())),
                                Children = temporarychildrenofMoiNode
                            };
                            ChildrenofMoiNodeV1_2_4.Add(temporaryMoiNode);
                        }
                    }

                    // The V1.3 root is added only when at least one group kept a test after the
                    // profile filter. An unrecognized profile string therefore removes this whole
                    // root.
                    TestSelectionNode RootNodeV1_2 = new TestSelectionNode();
                    if (ChildrenofMoiNodeV1_2_4.Count > 0)
                    {
                        RootNodeV1_2.Key = "Power Transmitter Compliance Test Cases V1.3";
                        RootNodeV1_2.Title = "Power Transmitter Compliance Test Cases V1.3";
                        RootNodeV1_2.Children = ChildrenofMoiNodeV1_2_4;

                        _testSelectionNodes.Add(RootNodeV1_2);
                    }
                }
            }

            ChildrenofMoiNodeV1_2_4 = new List<TestSelectionNode>();
            // V1.3.3 is built mode by mode like 1.2.4. No mode node here gets a Certified badge,
            // and the power profile is not applied.
            if (AllMoiList_V1_3_3 != null)
            {
                lock (AllMoiList_V1_3_3)
                {
                    foreach (QIAppMode key in AllMoiList_V1_3_3.Keys)
                    {
                        if (ShouldMoiBeAdded(key))
                        {
                            List<TestSelectionNode> MoiTestList = new List<TestSelectionNode>();
                            foreach (TestCaseDetails TestDetail in AllMoiList_V1_3_3[key])
                            {
                                TestSelectionNode _testSelectionNode = new TestSelectionNode();
                                _testSelectionNode.Key = TestDetail.DisplayName;
                                _testSelectionNode.Title = TestDetail.DisplayName;
                                if (TestDetail.TestResultObject.Testnotification != TestNotification.None)
                                    _testSelectionNode.TestNotification = TestDetail.TestResultObject.Testnotification.ToString();

                                MoiTestList.Add(_testSelectionNode);
                            }

                            // As in the 1.2.4 section, a mode with no tests adds no node, and an
                            // empty child list keeps the root out.
                            if (MoiTestList.Count > 0)
                            {
                                TestSelectionNode MoiNode = new TestSelectionNode
                                {
                                    Key = EnumHelper.GetEnumDescription(key),
                                    Title = EnumHelper.GetEnumDescription(key),
                                    Children = MoiTestList
                                };
                                ChildrenofMoiNodeV1_2_4.Add(MoiNode);
                            }
                        }
                    }

                    TestSelectionNode RootNodeV1_2 = new TestSelectionNode();
                    if (ChildrenofMoiNodeV1_2_4.Count > 0)
                    {
                        RootNodeV1_2.Key = "Beta Power Transmitter Compliance Test Cases V1.3.3";
                        RootNodeV1_2.Title = "Beta Power Transmitter Compliance Test Cases V1.3.3";
                        RootNodeV1_2.Children = ChildrenofMoiNodeV1_2_4;

                        _testSelectionNodes.Add(RootNodeV1_2);
                    }
                }
            }

            ChildrenofMoiNodeV1_2_4 = new List<TestSelectionNode>();
            // PPDE V1.1 is built the same way as V1.3.3. With Quavilor_PPDE as the stored
            // certification, ShouldMoiBeAdded passes the Quavilor_PPDE mode.
            if (AllMoiList_PPDE_1_1 != null)
            {
                lock (AllMoiList_PPDE_1_1)
                {
                    foreach (QIAppMode key in AllMoiList_PPDE_1_1.Keys)
                    {
                        if (ShouldMoiBeAdded(key))
                        {
                            List<TestSelectionNode> MoiTestList = new List<TestSelectionNode>();
                            foreach (TestCaseDetails TestDetail in AllMoiList_PPDE_1_1[key])
                            {
                                TestSelectionNode _testSelectionNode = new TestSelectionNode();
                                _testSelectionNode.Key = TestDetail.DisplayName;
                                _testSelectionNode.Title = TestDetail.DisplayName;
                                if (TestDetail.TestResultObject.Testnotification != TestNotification.None)
                                    _testSelectionNode.TestNotification = TestDetail.TestResultObject.Testnotification.ToString();

                                MoiTestList.Add(_testSelectionNode);
                            }

                            if (MoiTestList.Count > 0)
                            {
                                TestSelectionNode MoiNode = new TestSelectionNode
                                {
                                    Key = EnumHelper.GetEnumDescription(key),
                                    Title = EnumHelper.GetEnumDescription(key),
                                    Children = MoiTestList
                                };
                                ChildrenofMoiNodeV1_2_4.Add(MoiNode);
                            }
                        }
                    }

                    TestSelectionNode RootNodeV1_2 = new TestSelectionNode();
                    if (ChildrenofMoiNodeV1_2_4.Count > 0)
                    {
                        RootNodeV1_2.Key = "Power Transmitter Compliance Test Cases Quavilor PPDE V1.1";
                        RootNodeV1_2.Title = "Power Transmitter Compliance Test Cases Quavilor PPDE V1.1";
                        RootNodeV1_2.Children = ChildrenofMoiNodeV1_2_4;

                        _testSelectionNodes.Add(RootNodeV1_2);
                    }
                }
            }

            ChildrenofMoiNodeV1_2_4 = new List<TestSelectionNode>();
            // PPDE V2.0 is built like PPDE V1.1. Its mode check passes Quavilor_PPDE_2_0 when that
            // is the stored certification.
            if (AllMoiList_Ppde_2_0 != null)
            {
                lock (AllMoiList_Ppde_2_0)
                {
                    foreach (QIAppMode key in AllMoiList_Ppde_2_0.Keys)
                    {
                        if (ShouldMoiBeAdded(key))
                        {
                            List<TestSelectionNode> MoiTestList = new List<TestSelectionNode>();
                            foreach (TestCaseDetails TestDetail in AllMoiList_Ppde_2_0[key])
                            {
                                TestSelectionNode _testSelectionNode = new TestSelectionNode();
                                _testSelectionNode.Key = TestDetail.DisplayName;
                                _testSelectionNode.Title = TestDetail.DisplayName;
                                if (TestDetail.TestResultObject.Testnotification != TestNotification.None)
                                    _testSelectionNode.TestNotification = TestDetail.TestResultObject.Testnotification.ToString();

                                MoiTestList.Add(_testSelectionNode);
                            }

                            if (MoiTestList.Count > 0)
                            {
                                TestSelectionNode MoiNode = new TestSelectionNode
                                {
                                    Key = EnumHelper.GetEnumDescription(key),
                                    Title = EnumHelper.GetEnumDescription(key),
                                    Children = MoiTestList
                                };
                                ChildrenofMoiNodeV1_2_4.Add(MoiNode);
                            }
                        }
                    }

                    TestSelectionNode RootNodeV1_2 = new TestSelectionNode();
                    if (ChildrenofMoiNodeV1_2_4.Count > 0)
                    {
                        RootNodeV1_2.Key = "Power Transmitter Compliance Test Cases Quavilor PPDE V2.0";
                        RootNodeV1_2.Title = "Power Transmitter Compliance Test Cases Quavilor PPDE V2.0";
                        // This is the only root that carries the Certified badge at root level. In
                        // the 1.2.4 section the badge sits on two mode nodes instead.
                        RootNodeV1_2.TestNotification = "Certified";
                        RootNodeV1_2.Children = ChildrenofMoiNodeV1_2_4;

                        _testSelectionNodes.Add(RootNodeV1_2);
                    }
                }
            }


            // A missing license, an unknown profile or a certification that matches no loaded mode
            // can each leave this list empty, which is sent as an empty JSON array.
            return _testSelectionNodes;
        }

        /// <summary>
        /// Returns the descriptions of the certifications a user can select. PutCertificationFilter
        /// accepts these same strings and maps them back to QIAppMode with GetEnumFromDescription.
        /// </summary>
        [HttpGet("GetAppModeList")]
        public List<string> GetAppModeList()
        {
            List<string> moiNameList = new List<string>();
            // Walks QIAppMode values 1 to 15 by number. With IS_EPP10 set, only value 1 is
            // offered. Otherwise only the five top-level certifications are listed, in numeric
            // order.
            for (int i = 1; i <= 15; i++)
            {
                if (FWAppObj.FWHost?.PropertyBag.GetPropertyValue(PropertyItem.IS_EPP10))
                {
                    if (i == 1)
                    {
                        moiNameList.Add(EnumHelper.GetEnumDescription((QIAppMode)i));
                    }
                }
                else
                {
                    // Any value from 1 to 15 that is not one of these five members is skipped. A
                    // new top-level certification must have a value within 1 to 15 and be added to
                    // this condition before it is listed.
                    if(i==(int)QIAppMode.V_1_2_4 || i==(int)QIAppMode.V_1_3 || i==(int)QIAppMode.V_1_3_3 || i ==(int)QIAppMode.Quavilor_PPDE  || i == (int)QIAppMode.Quavilor_PPDE_2_0)
                    moiNameList.Add(EnumHelper.GetEnumDescription((QIAppMode)i)); 
                }
            }
            return moiNameList;
        }

        /// <summary>
        /// Copies the stored optimum coil positions into a transfer model, one key/value pair per
        /// coil, together with the current SS-check flag from QIHelper.
        /// </summary>
        [HttpGet("GetOptimumCoilValues")]
        public OptimumCoilValuesModel GetOptimumCoilValues()
        {
            OptimumCoilValuesModel optCoilposition = new OptimumCoilValuesModel();
            optCoilposition.sSCheck = TeldeVio.QIHelper.ssCheckForTestcases;
            // Entries follow the dictionary's enumeration order. After GetClearOptimumCoilValues
            // the table is empty, so CoilValue stays empty while sSCheck is still filled.
            foreach (var valueCoil in QIHelper.CoilOptimumPosition)
            {
                OptCoilData optCoilValue = new OptCoilData();

                // The key is the CoilType member name from ToString, the same form that
                // PutOptimumCoilValues parses back with Enum.TryParse.
                optCoilValue.key = valueCoil.Key.ToString();
                optCoilValue.value = valueCoil.Value;

                optCoilposition.CoilValue.Add(optCoilValue);
            }

            return optCoilposition;
        }

        [HttpGet("GetClearOptimumCoilValues")]
        public OptimumCoilValuesModel GetClearOptimumCoilValues()
        {
            // Clearing assigns an empty dictionary, so GetOptimumCoilValues then returns no coil
            // entries.
            TeldeVio.QIHelper.CoilOptimumPosition = new Dictionary<CoilType, double>();
            // The returned model is built new and carries none of the values that were just
            // discarded.
            OptimumCoilValuesModel _optCoilValues = new OptimumCoilValuesModel();

            return _optCoilValues;
        }

        /// <summary>
        /// Starts the search for the best coil position for one coil type.
        /// StopOptimumCoilPositionExecution ends the search and puts the host back to INITIALIZED.
        /// </summary>
        [HttpPut("PutOptimum")]
        public void PutOptimum(CoilOptimumModel coilOptimum)
        {
            // With no Ethernet link, the user is told and the host state is left untouched.
            if (FWAppObj.FWHost.EthernetConnectionStatus == EthernetConnectionState.DISCONNECTED)
            {
                FWAppObj.FWHost.ShowMessage("Tester failed to establish Communication!. please check ethernet connection and re-run again.", null, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                return;
            }
            // The data manager, status window and selected-test list are reset before the search.
            // Nothing from the previous run is still in them when the search starts.
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            // Marks the host BUSY before the search starts. StopOptimumCoilPositionExecution
            // returns it to INITIALIZED.
            FWAppObj.FWHost.HostState = HostState.BUSY;
            StatusWindow.Clearresults();
            ModuleHelper.AllMoiTestList = new Dictionary<QIAppMode, List<TestCaseDetails>>();

            ModuleHelper.TestResultSummary.AddTestResultsCount(0, 0, 0, 0, 0);

            // A coil name that does not parse leaves the default CoilType value, and the optimum
            // search still runs with it.
            Enum.TryParse(coilOptimum.CoilType, out CoilType _coilType);
            // The coil mismatch popup is updated for the chosen coil before GetCoilOptimumPosition
            // is called with the same coil.
            ControllerHelper.C2Engine.objtesterComm.UpdateCoilMismatchPopup(_coilType, true);
            ControllerHelper.C2Engine.GetCoilOptimumPosition(_coilType);
        }

        [HttpPut("PutOptimumCoilValues")]
        public void PutOptimumCoilValues(OptimumCoilValuesModel coilValue)
        {
            // Replaces the whole table rather than merging into it. A repeated coil key makes Add
            // throw part-way, leaving a partial table.
            TeldeVio.QIHelper.CoilOptimumPosition = new Dictionary<CoilType, double>();

            // Each key goes through Enum.TryParse, so an unparsable name is stored under the
            // default CoilType value. For example, two unparsable names both map to that default,
            // and the second Add throws, leaving only the entries added before it.
            for (int i = 0; i < coilValue.CoilValue.Count; i++)
            {
                Enum.TryParse(coilValue.CoilValue[i].key, out CoilType key);
                TeldeVio.QIHelper.CoilOptimumPosition.Add(key, coilValue.CoilValue[i].value);
            }
        }

        /// <summary>
        /// Ends the optimum search started by PutOptimum. It turns off the optimum button flag and
        /// lets the status window be overwritten again before stopping the service.
        /// </summary>
        [HttpGet("StopOptimumCoilPositionExecution")]
        public void StopOptimumCoilPositionExecution()
        {
            QIHelper.EnableCoiloptimumPositionbtn = false;
            StatusWindow.DontOverwritestatus = false;
            // Stops the service and lets packets flow again before the host is marked INITIALIZED.
            ControllerHelper.C2Engine.objtesterComm.Stop_Service("GetCoilOptimumPosition");
            // Lifts the SignalStrength packet restriction in the controller and clears its
            // previous test case. Only after both calls is the host marked INITIALIZED.
            ControllerHelper.C3Controller.RestrictPacketfromFlow(false, MsgType.SignalStrength);
            ControllerHelper.C3Controller.ClearPrevTestCase();
            FWAppObj.FWHost.HostState = HostState.INITIALIZED;
        }

        /// <summary>
        /// Rebuilds AllMoiTestList so it holds only the tests named in selectedTestIds, grouped by
        /// mode, and then starts execution. The request is ignored unless the host is INITIALIZED.
        /// </summary>
        [HttpPost("PostTestListToExecute/{RerunCount}/{isTestConfigRun}")]
        public void PostTestListToExecute(int RerunCount, bool isTestConfigRun, [FromBody] List<string> selectedTestIds )
        {
            // In any other host state, such as BUSY during a capture, the request is ignored and
            // no error is returned.
            if (FWAppObj.FWHost.HostState == HostState.INITIALIZED)
            {
                ModuleHelper.isTestConfigExecution = isTestConfigRun;
                // Clears the selection made by the previous run before the new one is built.
                ModuleHelper.AllMoiTestList.Clear();
                // The plot is cleared and set to channels CH1 to CH4 before any tests are loaded.
                ModuleHelper.GRLplot.ResetPlot(new List<MeasurementChannels> {
                     MeasurementChannels.CH1_I_IN,
                     MeasurementChannels.CH2_V_RECT,
                     MeasurementChannels.CH3_V_COIL,
                     MeasurementChannels.CH4_I_COIL});

                // Saves properties before loading tests so the run uses the current settings.
                ControllerHelper.PropertyBag.SavePropertyFile();
                // Gathers the selected tests for each mode across all five versions. A mode is
                // added only when it has at least one selected test.
                Dictionary<QIAppMode, List<TestCaseDetails>> TestCasesDetails = new Dictionary<QIAppMode, List<TestCaseDetails>>();

                // Each version's full list is fetched here with no license check, unlike
                // GetTestCaseList. Names that the user could not have seen in the tree can
                // therefore still match if they are sent.
                Dictionary<QIAppMode, List<TestCaseDetails>> AllMoiList = ModuleHelper.Get_All_C3Tests(true);
                foreach (var key in AllMoiList.Keys)
                {
                    List<TestCaseDetails> tempTestCaseDetails = new List<TestCaseDetails>();
                    foreach (TestCaseDetails TestDetail in AllMoiList[key])
                    {
                        bool isIncludedTestCase = false;
                        // Matching is on TestResultObject.TestName. An id that matches nothing is
                        // dropped without notice. An empty selection runs with an empty list.
                        if (selectedTestIds.Contains(TestDetail.TestResultObject.TestName))
                        {
                            // Selected tests are flagged on both the details object and its result
                            // object. Tests that are not selected keep whatever selection flags
                            // they already had, because nothing here sets them to false.
                            TestDetail.TestResultObject.m_IsSelected = true;
                            TestDetail.IsSelected = true;
                            isIncludedTestCase = true;
                        }
                        if (isIncludedTestCase)
                            tempTestCaseDetails.Add(TestDetail);
                    }
                    // TestCasesDetails builds up across all five loaders. If two loaders returned
                    // the same mode key with selected tests, this Add would throw and execution
                    // would not start.
                    if (tempTestCaseDetails.Count > 0)
                        TestCasesDetails.Add(key, tempTestCaseDetails);
                }

                // The same selection pass is repeated for V1.3, V1.3.3, PPDE V1.1 and PPDE V2.0,
                // each time replacing AllMoiList with the next loader's result.
                AllMoiList = ModuleHelper.Get_All_C3Tests_V1_3(true);
                foreach (var key in AllMoiList.Keys)
                {
                    List<TestCaseDetails> tempTestCaseDetails = new List<TestCaseDetails>();
                    foreach (TestCaseDetails TestDetail in AllMoiList[key])
                    {
                        bool isIncludedTestCase = false;
                        if (selectedTestIds.Contains(TestDetail.TestResultObject.TestName))
                        {
                            TestDetail.TestResultObject.m_IsSelected = true;
                            TestDetail.IsSelected = true;
                            isIncludedTestCase = true;
                        }
                        if (isIncludedTestCase)
                            tempTestCaseDetails.Add(TestDetail);
                    }
                    if (tempTestCaseDetails.Count > 0)
                        TestCasesDetails.Add(key, tempTestCaseDetails);
                }

                AllMoiList = ModuleHelper.Get_All_C3Tests_V1_3_3(true);
                foreach (var key in AllMoiList.Keys)
                {
                    List<TestCaseDetails> tempTestCaseDetails = new List<TestCaseDetails>();
                    foreach (TestCaseDetails TestDetail in AllMoiList[key])
                    {
                        bool isIncludedTestCase = false;
                        if (selectedTestIds.Contains(TestDetail.TestResultObject.TestName))
                        {
                            TestDetail.TestResultObject.m_IsSelected = true;
                            TestDetail.IsSelected = true;
                            isIncludedTestCase = true;
                        }
                        if (isIncludedTestCase)
                            tempTestCaseDetails.Add(TestDetail);
                    }
                    if (tempTestCaseDetails.Count > 0)
                        TestCasesDetails.Add(key, tempTestCaseDetails);
                }

                AllMoiList = ModuleHelper.Get_All_PpdeTests(true);
                foreach (var key in AllMoiList.Keys)
                {
                    List<TestCaseDetails> tempTestCaseDetails = new List<TestCaseDetails>();
                    foreach (TestCaseDetails TestDetail in AllMoiList[key])
                    {
                        bool isIncludedTestCase = false;
                        if (selectedTestIds.Contains(TestDetail.TestResultObject.TestName))
                        {
                            TestDetail.TestResultObject.m_IsSelected = true;
                            TestDetail.IsSelected = true;
                            isIncludedTestCase = true;
                        }
                        if (isIncludedTestCase)
                            tempTestCaseDetails.Add(TestDetail);
                    }
                    if (tempTestCaseDetails.Count > 0)
                        TestCasesDetails.Add(key, tempTestCaseDetails);
                }

                AllMoiList = ModuleHelper.Get_All_Ppde_2_0Tests(true);
                foreach (var key in AllMoiList.Keys)
                {
                    List<TestCaseDetails> tempTestCaseDetails = new List<TestCaseDetails>();
                    foreach (TestCaseDetails TestDetail in AllMoiList[key])
                    {
                        bool isIncludedTestCase = false;
                        if (selectedTestIds.Contains(TestDetail.TestResultObject.TestName))
                        {
                            TestDetail.TestResultObject.m_IsSelected = true;
                            TestDetail.IsSelected = true;
                            isIncludedTestCase = true;
                        }
                        if (isIncludedTestCase)
                            tempTestCaseDetails.Add(TestDetail);
                    }
                    if (tempTestCaseDetails.Count > 0)
                        TestCasesDetails.Add(key, tempTestCaseDetails);
                }

                // The report details and execution read AllMoiTestList. It must therefore be
                // assigned before both calls.
                ModuleHelper.AllMoiTestList = TestCasesDetails;
                ControllerHelper.C2Engine.UpdateStaticVariable_MOI_Report_Details();
                // RerunCount is passed to the engine unchanged.
                ControllerHelper.C2Engine.ExecuteTestCases(RerunCount);
            }
        }

        /// <summary>
        /// Only logs the click and sets the shared skip flag. It stops nothing directly, and
        /// GetCapabilities sets the flag back to false.
        /// </summary>
        [HttpPut("PutSkipTestCase")]
        public void PutSkipTestCase()
        {
            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "***************  USER CLICKED SKIP *****************");
            ModuleHelper.IsSkip_testCase = true;
        }

        /// <summary>
        /// Takes a description string such as those from GetAppModeList. It sets the live app mode
        /// and stores the value under SELECTED_CERTIFICATION, which is what ShouldMoiBeAdded reads.
        /// A later GetTestCaseList therefore shows the new certification's modes.
        /// </summary>
        [HttpPut("PutCertificationFilter/{Certification}")]
        public void PutCertificationFilter(string Certification)
        {
            QIAppMode _qIAppMode = EnumHelper.GetEnumFromDescription<QIAppMode>(Certification);
            TeldeVio.QIHelper.QIAppmode = _qIAppMode;

            _propertyBag.UpdateProperty(PropertyItem.SELECTED_CERTIFICATION, _qIAppMode);
        }

        /// <summary>
        /// Stores the whole configuration in the property bag, then copies its parts into QIHelper
        /// and ModuleHelper statics. GetQIConfiguration reads the stored copy back, but takes
        /// ssCheckForTestcases from QIHelper.
        /// </summary>
        [HttpPut("PutQIConfiguration")]
        public void PutQIConfiguration([FromBody] QIConfiguration Qiconfig)
        {
            _propertyBag.UpdateProperty(PropertyItem.QIConfigurationData, Qiconfig);
            TeldeVio.QIHelper.qIConfiguration = Qiconfig;
            TeldeVio.QIHelper.supportedProps = Qiconfig.supportedProps;
            TeldeVio.QIHelper.supportedSRQProps = Qiconfig.supportedSRQProps;
            TeldeVio.QIHelper.supportedADCProps = Qiconfig.supportedADCProps;
            TeldeVio.QIHelper.ssCheckForTestcases = Qiconfig.ssCheckForTestcases;
            ModuleHelper.Disable_Popup = Qiconfig.disablePopup;

        }
        /// <summary>
        /// A null body leaves objgetCap and IsGetCapsValUpdated unchanged.
        /// </summary>
        [HttpPut("PutGetCapabilitiesData")]
        public void PutGetCapabilitiesData(GetCapabilitiesModel GetCaps)
        {
            if (GetCaps != null)
            {
                HelperMethods getCapsOtherTests = new HelperMethods();
                // Compare_GetCaps_DefaultValues returning true sets IsGetCapsValUpdated to false.
                // Any difference from the defaults in HelperMethods sets it to true.
                GetCapabilitiesModel _getCapsValues = getCapsOtherTests.GetDefaultgetCapsValue();

                // Records whether the submitted capabilities differ from the defaults.
                if (getCapsOtherTests.Compare_GetCaps_DefaultValues(_getCapsValues, GetCaps))
                { QIHelper.IsGetCapsValUpdated = false; }
                else { QIHelper.IsGetCapsValUpdated = true; }
                // An empty name keeps the current BSUT name. Every other field is overwritten.
                TeldeVio.QIHelper.objgetCap.bsutName = GetCaps.bsutName != "" ? GetCaps.bsutName : TeldeVio.QIHelper.objgetCap.bsutName;
                // From here the fields are copied one to one. A body that omits a field writes
                // that field's default value into objgetCap.
                TeldeVio.QIHelper.objgetCap.AI = GetCaps.AI;
                TeldeVio.QIHelper.objgetCap.majorVersion = GetCaps.MajorVersion;
                TeldeVio.QIHelper.objgetCap.minorVersion = GetCaps.MinorVersion;
                TeldeVio.QIHelper.objgetCap.manufacturerCode = GetCaps.ManufacturerCode;
                TeldeVio.QIHelper.objgetCap.potentialPower = GetCaps.PotentialPower;
                TeldeVio.QIHelper.objgetCap.guaranteedPower = GetCaps.GuaranteedPower;
                TeldeVio.QIHelper.objgetCap.dupSupport = GetCaps.DupSupport;
                TeldeVio.QIHelper.objgetCap.OB = GetCaps.OB;
                TeldeVio.QIHelper.objgetCap.wpid = GetCaps.Wpid;
                TeldeVio.QIHelper.objgetCap.NRS = GetCaps.NRS;
                TeldeVio.QIHelper.objgetCap.BufferSize = GetCaps.BufferSize;
            }
        }
        /// <summary>
        /// Asks the engine to stop the running tests, then resets shared flags and marks the host
        /// INITIALIZED.
        /// </summary>
        [HttpGet("StopTestExecution")]
        public void StopTestExecution()
        {
            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "***************  USER CLICKED FORCE STOP *****************");
            ControllerHelper.C2Engine.StopTestExecution();

            // A force stop clears the FOD, capture, optimum and ramp flags, but leaves the
            // read-caps and certificate flags set.
            ModuleHelper.IsThermomuxEnableReq = true;
            ModuleHelper.fodReachedMaxTemp = false;
            ModuleHelper.DigitalPingMaxRetry = false;
            ModuleHelper.btnClickHelper.FODStartTestCase = false;
            ModuleHelper.btnClickHelper.GetCoilOptimumPosition = false;
            ModuleHelper.btnClickHelper.StartCapture = false;
            ModuleHelper.btnClickHelper.LoadRamp = false;
            FWAppObj.FWHost.HostState = HostState.INITIALIZED;
        }

        /// <summary>
        /// Decides whether a mode's tests belong to the currently selected certification. Any
        /// certification not listed here matches nothing, so the tree shows no tests for it.
        /// </summary>
        private bool ShouldMoiBeAdded(QIAppMode moiName)
        {
            // The stored certification is read on every call, so one GetTestCaseList request reads
            // it once for each mode it checks.
            var _selectedCertification = _propertyBag.GetPropertyValue(PropertyItem.SELECTED_CERTIFICATION);

            // IS_EPP10 overrides the stored certification and forces the 1.2.4 mode set.
            // GetCertificationFilter applies the same override so the UI and the tree agree.
            if (FWAppObj.FWHost?.PropertyBag.GetPropertyValue(PropertyItem.IS_EPP10)) _selectedCertification = QIAppMode.V_1_2_4;
            
            if (_selectedCertification == QIAppMode.V_1_2_4)
            {
                // This range check also depends on the numeric order of QIAppMode.
                if (moiName >= QIAppMode.APP_MOI_CERTIFIED_MODE && moiName <= QIAppMode.APP_ALL_V1_2_Only_1F_TX)
                    return true;
            }
            else if (_selectedCertification == QIAppMode.V_1_3)
            {
                // Selecting V_1_3 passes every mode in the V1.3 numeric range. Selecting
                // APP_PTC_1_3_ALL_MODE passes only the four modes named in its branch.
                if (moiName >= QIAppMode.APP_PTC_1_3_ALL_MODE && moiName <= QIAppMode.APP_CTS_V1_3_COMMON)
                    return true;
            }
            else if (_selectedCertification == QIAppMode.APP_MOI_CERTIFIED_MODE)
            {
                // APP_ALL_V1_2_Only_1F_TX is shared: each of the two 1.2.4 sub-selections passes
                // it along with its own mode.
                if (moiName == QIAppMode.APP_MOI_CERTIFIED_MODE || moiName == QIAppMode.APP_ALL_V1_2_Only_1F_TX)
                    return true;
            }
            else if (_selectedCertification == QIAppMode.APP_MOI_1_2_4_PTRX_BEACON_MODE)
            {
                if (moiName == QIAppMode.APP_MOI_1_2_4_PTRX_BEACON_MODE || moiName == QIAppMode.APP_ALL_V1_2_Only_1F_TX)
                    return true;
            }
            else if (_selectedCertification == QIAppMode.APP_PTC_1_3_ALL_MODE)
            {
                if (moiName == QIAppMode.APP_PTC_1_3_ALL_MODE || moiName == QIAppMode.APP_CTS_V1_3_BPP ||
                    moiName == QIAppMode.APP_CTS_V1_3_COMMON || moiName == QIAppMode.APP_CTS_V1_3_EPP)
                    return true;
            }
            else if (_selectedCertification == QIAppMode.APP_MOI_CUSTOMIZED)
            {
                // The customized selection passes its own mode plus the V1.3 BPP and common modes,
                // but not the V1.3 EPP mode.
                if (moiName == QIAppMode.APP_MOI_CUSTOMIZED || moiName == QIAppMode.APP_CTS_V1_3_BPP ||
                    moiName == QIAppMode.APP_CTS_V1_3_COMMON)
                    return true;
            }
            else if (_selectedCertification == QIAppMode.APP_PTC_1_3_HEADLESS_MODE)
            {
                if (moiName == QIAppMode.APP_PTC_1_3_HEADLESS_MODE || moiName == QIAppMode.APP_CTS_V1_3_HEADLESS ||
                    moiName == QIAppMode.APP_CTS_V1_3_COMMON || moiName == QIAppMode.APP_CTS_V1_3_EPP)
                    return true;
            }
            else if (_selectedCertification == QIAppMode.Quavilor_PPDE)
            {
                if (moiName == QIAppMode.Quavilor_PPDE)
                    return true;
            }
            else if (_selectedCertification == QIAppMode.Quavilor_PPDE_2_0)
            {
                if (moiName == QIAppMode.Quavilor_PPDE_2_0)
                    return true;
            }
            else if (_selectedCertification == QIAppMode.V_1_3_3)
            {
                // V_1_3_3 passes four named static modes rather than a numeric range. This check
                // is separate from the range used to sort the cached list in GetTestCaseList.
                if (moiName == QIAppMode.APP_STATIC_LD_1_3_HEADLESS || moiName == QIAppMode.APP_STATIC_LD_1_3_EPP ||
                    moiName == QIAppMode.APP_STATIC_LD_1_3_COMMON || moiName == QIAppMode.APP_STATIC_LD_1_3_BPP)
                    return true;
            }

            // Reached when the mode did not match the stored certification's branch, or when the
            // stored certification has no branch at all.
            return false;
        }

        [HttpGet("GetQIConfiguration")]
        public QIConfiguration GetQIConfiguration()
        {
            QIConfiguration _QIConfiguration = _propertyBag.GetPropertyValue(PropertyItem.QIConfigurationData);

            // The first call after start-up resets the saved configuration to defaults. Later
            // calls return the stored one.
            if (ModuleHelper.IsApplicationStarted == false)
            {
                _QIConfiguration = new QIConfiguration();
                _propertyBag.UpdateProperty(PropertyItem.QIConfigurationData, _QIConfiguration);
                ModuleHelper.IsApplicationStarted = true;
            }
            // The SS-check flag always comes from the live helper, not from the stored
            // configuration.
            _QIConfiguration.ssCheckForTestcases = TeldeVio.QIHelper.ssCheckForTestcases;


            return _QIConfiguration;
        }

        /// <summary>
        /// Returns the description form of the certification, the same strings GetAppModeList lists
        /// and PutCertificationFilter accepts.
        /// </summary>
        [HttpGet("GetCertificationFilter")]
        public string GetCertificationFilter()
        {
            QIAppMode _selectedCertification = _propertyBag.GetPropertyValue(PropertyItem.SELECTED_CERTIFICATION);

            if (FWAppObj.FWHost?.PropertyBag.GetPropertyValue(PropertyItem.IS_EPP10)) _selectedCertification = QIAppMode.V_1_2_4;

            // This method gets the Enum description from value
            return EnumHelper.GetEnumDescription(_selectedCertification);
        }

        /// <summary>
        /// A coil name that does not parse selects the default CoilType value.
        /// </summary>
        [HttpPut("PutSelectcoil/{coil}")]
        public void PutSelectcoil(string coil)
        {
            Enum.TryParse(coil, out CoilType _coilType);
            ControllerHelper.C3Controller.CoilSelection(_coilType, true);
        }

        [HttpPut("PutFodTestExecutionStart")]
        public void PutFodTestExecutionStart(FodStartExecutionModel fodTestExecution)
        {
            // Each field that fails to parse becomes 0. Parsing is done before the Ethernet check,
            // but no hardware is touched until after it.
            Enum.TryParse(fodTestExecution.selectedCoil, out CoilType coilType);

            // Temperature streaming and the readings are reset even when the request then stops on
            // the Ethernet check.
            FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;
            // Zeroing these readings means GetFODcurrentLoad reports 0 until new data arrives for
            // this run.
            StatusWindow.Clearresults();
            QIHelper.MaxTemp = 0;
            QIHelper._Coiltemp = 0;
            QIHelper._dCurrentLoad = 0;

            if (FWAppObj.FWHost.EthernetConnectionStatus == EthernetConnectionState.DISCONNECTED)
            {
                FWAppObj.FWHost.ShowMessage("Tester failed to establish Communication!. please check ethernet connection and re-run again.",
                     null, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                return;
            }

            // Configures the thermo mux only when temperature data is not already flowing.
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                ControllerHelper.C3Controller.ConfigureThermoMux(true);
            }
            ModuleHelper.AllMoiTestList = new Dictionary<QIAppMode, List<TestCaseDetails>>();

            // Max and min load are parsed as whole numbers. For example, "1.5" fails to parse and
            // becomes 0.
            int.TryParse(fodTestExecution.MaxLoad, out int _MaxLoad);
            int.TryParse(fodTestExecution.MinLoad, out int _MinLoad);
            // IsThermomuxEnableReq is cleared for the FOD run. GetFodTestExecutionStop and
            // StopTestExecution set it back to true.
            ModuleHelper.IsThermomuxEnableReq = false;

            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            // The FOD plot has six channels: the four used for test runs plus CH8 and CH9.
            ModuleHelper.GRLplot.ResetPlot(new List<MeasurementChannels> {
                MeasurementChannels.CH3_V_COIL,
                MeasurementChannels.CH4_I_COIL,
                MeasurementChannels.CH1_I_IN,
                MeasurementChannels.CH2_V_RECT,
                MeasurementChannels.CH8_COIL_TEMP,
                MeasurementChannels.CH9_BSUT_TEMP});

            FWAppObj.FWHost.HostState = HostState.BUSY;

            int.TryParse(fodTestExecution.TestDuration, out int _testDuration);
            // The ramp step is parsed straight into the controller's static field. A bad value
            // sets it to 0 for this run.
            int.TryParse(fodTestExecution.RampLoad, out Qi_Controller.mFODStepSize_mA);
            int.TryParse(fodTestExecution.deltaP, out int _deltaP);
            int.TryParse(fodTestExecution.deltaP5W, out int _deltaP5W);
            int.TryParse(fodTestExecution.deltaP10W, out int _deltaP10W);
            int.TryParse(fodTestExecution.deltaQ, out int _deltaQ);
            // PEst is the only field parsed as a double. Every other numeric field here is parsed
            // as an int.
            double.TryParse(fodTestExecution.PEst, out double _pEct);
            int _resFreq = 0;
            // The resonant frequency is used only when FOD 1.3 is on. Otherwise it is passed as 0.
            if (QIHelper.IsFOD_1_3Enabled)
                int.TryParse(fodTestExecution.ResFreq, out _resFreq);

            // CTS mode is set before FODtestCase runs. The streamer start switches to custom mode
            // instead.
            ControllerHelper.C3Controller.SetTester_CTS_Mode();
            // The 1000 passed here is a fixed argument of FODtestCase, not a user value.
            ModuleHelper.FODtestCase(true, _MaxLoad, _MinLoad, 1000, true, _testDuration, false, coilType, fodTestExecution.selectedTestCaseKey, _deltaP, _deltaP5W, _deltaP10W, _deltaQ, false, _resFreq, fodTestExecution.selectedTestcaseLabel, _pEct);
            // Puts the step back to 10 once FODtestCase returns, so the next run does not reuse
            // this request's value.
            Qi_Controller.mFODStepSize_mA = 10;
        }

        /// <summary>
        /// Undoes a FOD session. It turns off the assertion message, power negotiation and both SRQ
        /// configurations, stops the manual-execution service, and resets the FOD flags, coil
        /// choice and profile in QIHelper.
        /// </summary>
        [HttpGet("GetFodTestExecutionStop")]
        public void GetFodTestExecutionStop()
        {
            ControllerHelper.C3Controller.Set_FOD_STOP_AssertionMessage(false);
            ControllerHelper.C3Controller.negotiateGuarenteedPowerbasedonPotentialPower(false);
            ControllerHelper.C3Controller.ConfigSRQGP(false, 15);
            ControllerHelper.C3Controller.ConfigSRQMP(false, 15);
            // Shortens the stop delay to 20 for this service only, then restores 500. Every later
            // Stop_Service call relies on that 500.
            ControllerHelper.C2Engine.objtesterComm.m_StopServiceDelay = 20;
            ControllerHelper.C2Engine.objtesterComm.Stop_Service("FODtestCaseManualExecution");
            // The delay is set back right after the call, so only this stop uses 20.
            ControllerHelper.C2Engine.objtesterComm.m_StopServiceDelay = 500;
            ModuleHelper.IsThermomuxEnableReq = true;
            FWAppObj.FWHost.HostState = HostState.INITIALIZED;
            QIHelper.IsLoadHandleEnabled = false;
            FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;
            QIHelper.FODtestCoilSelect = CoilType.COIL_RESOURCENOTAVAILABLE;
            QIHelper.FODtestCaseDecode = DutProfile.PROFILE_HEADLESS;
            TeldeVio.QIHelper.IsFODTestEnabled = false;
            // With BROKEN_LOAD2 set, the load is put back in CR mode after the FOD test ends.
            if (FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.BROKEN_LOAD2))
                ControllerHelper.C3Controller.ControlFODtestCaseLoad(EloadMode.RESISTANCE);
        }

        /// <summary>
        /// Copies seven in-progress flags from the request into the shared btnClickHelper.
        /// GetExecutionButtonStatus builds its reply from the same object, so any caller sees the
        /// last values that were put.
        /// </summary>
        [HttpPut("PutExecutionButtonStatus")]
        public void PutExecutionButtonStatus(ExecutionButtonStatus buttonStatus)
        {
            ModuleHelper.btnClickHelper.FODStartTestCase = buttonStatus.FodStartTestCaseInProgress;
            ModuleHelper.btnClickHelper.StartCapture = buttonStatus.FodStartCaptureInProgress;
            ModuleHelper.btnClickHelper.GetCoilOptimumPosition = buttonStatus.OptimumCoilInProgress;
            ModuleHelper.btnClickHelper.LoadRamp = buttonStatus.LoadRampInProgress;
            ModuleHelper.btnClickHelper.enableGetTestStatus = buttonStatus.testStatusInProgress;
            ModuleHelper.btnClickHelper.readcaps = buttonStatus.readCapsInProgress;
            ModuleHelper.btnClickHelper.readCertificate = buttonStatus.readCertificate;
        }

        [HttpGet("GetExecutionButtonStatus")]
        public ExecutionButtonStatus GetExecutionButtonStatus()
        {
            return new ExecutionButtonStatus(ModuleHelper.btnClickHelper);
        }

        [HttpPut("PutCurrentTemperatureReadings")]
        public Dictionary<ThermoMuxChannel, float> PutCurrentTemperatureReadings([FromBody] Dictionary<ThermoMuxChannel, int> selChannel)
        {
            // The selection is saved first and then read back, so the stored property is what
            // drives the read.
            _propertyBag.UpdateProperty(PropertyItem.SELECTED_THERMOCOUPLE, selChannel);
            Dictionary<ThermoMuxChannel, int> selectedChannel = _propertyBag.GetPropertyValue(PropertyItem.SELECTED_THERMOCOUPLE);

            List<float> tempvals = new List<float>();
            List<int> Chaneel = new List<int>();


            // For example, a selection of {A: 1, B: 0, C: 1} reads channels A and C. The first two
            // readings returned then go to A and C in that order.
            foreach (KeyValuePair<ThermoMuxChannel, int> entry in selectedChannel)
            {
                // Only channels whose value is 1 are read. The order of the channel list decides
                // how readings are paired below.
                if (entry.Value == 1)
                {
                    Chaneel.Add((int)entry.Key);
                }
            }

            Dictionary<ThermoMuxChannel, float> Thermodetaila = new Dictionary<ThermoMuxChannel, float>();
            // The mux is configured on every call, not only when temperature data is off as in the
            // FOD start.
            bool isThemoconfigSuccess = ControllerHelper.C3Controller.ConfigureThermoMux(true);
            if (isThemoconfigSuccess)
            {
                tempvals = ControllerHelper.C3Controller.GetCurrentTempValues();

                // An empty reading list leaves the result empty even though the mux was
                // configured, so the caller gets no -1 markers in that case.
                if (tempvals.Count > 0)
                {
                    for (int i = 0; i < Chaneel.Count; i++)
                    {
                        // Readings are matched to channels by position, so tempvals must come back
                        // in the same order as the selected channels. If there are fewer readings
                        // than channels, this throws.
                        Thermodetaila.Add((ThermoMuxChannel)Chaneel[i], tempvals[i]);
                    }
                }
            }
            else
            {
                for (int i = 0; i < Chaneel.Count; i++)
                {
                    // If the mux cannot be configured, every selected channel reports -1.
                    Thermodetaila.Add((ThermoMuxChannel)Chaneel[i], -1);
                }
            }

            return Thermodetaila;
        }

        [HttpGet("GetAmbientandCoilTemperatures")]
        public FODTestExecustionModel GetAmbientandCoilTemperatures()
        {
            return ControllerHelper.GetAmbientandCoilTemperatures();
        }

        /// <summary>
        /// Starts the QiSignalCapture service in custom mode on the chosen channels.
        /// GetStopStreamer stops the service and undoes the custom load and trigger settings.
        /// </summary>
        [HttpPut("PutFODStartStreamer")]
        public void PutFodStartStreamer(List<MeasurementChannels> listOfMeasurementChannel = null)
        {
            StatusWindow.Clearresults();
            if (FWAppObj.FWHost.EthernetConnectionStatus == EthernetConnectionState.DISCONNECTED)
            {
                FWAppObj.FWHost.ShowMessage("Tester failed to establish Communication!. please check ethernet connection and re-run again.",
                     null, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1,
                     MessageBoxOptions.DefaultDesktopOnly, true);
                // Unlike the FOD start, this path also puts the host back to INITIALIZED when the
                // Ethernet link is down.
                FWAppObj.FWHost.HostState = HostState.INITIALIZED;
                return;
            }

            // TestCaseSkip stays false while capturing, and GetStopStreamer sets it back to true.
            ControllerHelper.TestCaseSkip = false;
            ModuleHelper.AllMoiTestList = new Dictionary<QIAppMode, List<TestCaseDetails>>();

            // An empty or missing channel list falls back to the four default capture channels.
            if (listOfMeasurementChannel == null || listOfMeasurementChannel.Count <= 0)
            {
                listOfMeasurementChannel = new List<MeasurementChannels> {
                    MeasurementChannels.CH2_V_RECT,
                    MeasurementChannels.CH1_I_IN,
                    MeasurementChannels.CH3_V_COIL,
                    MeasurementChannels.CH4_I_COIL };
            }

            ModuleHelper.GRLplot.ResetPlot(listOfMeasurementChannel);
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            FWAppObj.FWHost.HostState = HostState.BUSY;
            ModuleHelper.TestResultSummary.AddTestResultsCount(0, 0, 0, 0, 0);
            if (!QIHelper.EnabledCustomMode)
                ControllerHelper.C3Controller.SetTester_CustomMode();

            // Count is never negative, so this block always runs.
            if (!(ControllerHelper.ConfigQIpackets.ConfigPhase.Count < 0))
            {
                // Pushes the packet setup held in ControllerHelper.ConfigQIpackets to the tester
                // before the capture service starts.
                CustomAPIConfiguration CustomAPI = new CustomAPIConfiguration();
                CustomAPI.PutQiPacketInformation(ControllerHelper.ConfigQIpackets);
            }

            // The packet log from the last test-case run is deleted once, before a custom-mode
            // capture starts.
            if (QIHelper.IsTestCaseModeExecuted)
            {
                ControllerHelper.DeletePacketLogFile();
                QIHelper.IsTestCaseModeExecuted = false;
            }

            if (QIHelper.IsAutoCoilDetectionEnabled)
                ControllerHelper.C2Engine.objtesterComm.UpdateCoilMismatchPopup(QIHelper.SelectedcoilTypeinFW, true);

            // The service name given here is the one GetStopStreamer passes to Stop_Service.
            ControllerHelper.C2Engine.objtesterComm.Start_Service("QiSignalCapture", listOfMeasurementChannel, false, 95);

            if (QIHelper._dCurrentresistiveload > 0 && QIHelper._dutProfile == DutProfile.PROFILE_HEADLESS)
            {
                // The resistive load is held in ohms and sent in milliohms. For example, 2.5
                // becomes 2500.
                ControllerHelper.C3Controller.SetEload((int)(QIHelper._dCurrentresistiveload * 1000), Eload.PTX_LOAD_1, EloadMode.RESISTANCE);
                if (QIHelper.Custom_load_PTphase)
                    ControllerHelper.C3Controller.CustomLoadinPTphaseEventAfterdetachAttach(true, QIHelper._dCurrentresistiveload);
            }
            else if (QIHelper.CustomLightLoadValue != -1 && QIHelper._dutProfile == DutProfile.PROFILE_FIXED_LOAD)
            {
                ControllerHelper.C3Controller.CustomFixedLoadHandling(true);
                // The light load value is cast to int without scaling, unlike the resistive load
                // above, which is multiplied by 1000.
                ControllerHelper.C3Controller.SetEload((int)QIHelper.CustomLightLoadValue, Eload.PTX_LOAD_1, EloadMode.RESISTANCE);
            }
        }

        /// <summary>
        /// Stops the capture, then undoes each custom setting whose flag is still set: pattern
        /// timing, trigger, full-load resistance, fixed light load and ping restriction. Last, it
        /// saves the results.
        /// </summary>
        [HttpGet("GetStopStreamer")]
        public string GetStopStreamer()
        {
            // Uses a stop delay of 100 for the capture service, then restores the usual 500.
            ControllerHelper.C2Engine.objtesterComm.m_StopServiceDelay = 100;
            ControllerHelper.C2Engine.objtesterComm.Stop_Service("QiSignalCapture");
            if (QIHelper.Custom_load_PTphase)
                ControllerHelper.C3Controller.CustomLoadinPTphaseEventAfterdetachAttach(false, 0);
            ControllerHelper.C2Engine.objtesterComm.m_StopServiceDelay = 500;
            FWAppObj.FWHost.HostState = HostState.INITIALIZED;
            if (FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.BROKEN_LOAD2))
                ControllerHelper.C3Controller.ControlFODtestCaseLoad(EloadMode.RESISTANCE);
            TeldeVio.QIHelper.Is_EndNeg_Autoupdate_Enabled = false;
            if (TeldeVio.QIHelper.RP_Customtiming)
            {
                ControllerHelper.C3Controller.ConfigureRPP(true, 5000);
            }
            if (TeldeVio.QIHelper.TriggerMsg)
            {
                TeldeVio.QIHelper.TriggerMsg = false;
                ControllerHelper.C3Controller.PicoScopepacketTrigger(false, MsgType.CUSTOM);
            }
            if (TeldeVio.QIHelper.IsFullLoadResistanceApplied)
            {
                TeldeVio.QIHelper.IsFullLoadResistanceApplied = false;
                ControllerHelper.C3Controller.FullLoadResistance(false, 0);
            }
            // Resets the light load to -1 so the next capture does not apply it again.
            if (TeldeVio.QIHelper.CustomLightLoadValue != -1)
            {
                TeldeVio.QIHelper.CustomLightLoadValue = -1;
                ControllerHelper.C3Controller.CustomFixedLoadHandling(false);
            }
            if (QIHelper.IsPingenabled)
                ControllerHelper.C3Controller.RestrictPacketfromFlow(false, MsgType.SignalStrength);
            string FolderPath = "";
            // Results are saved to a folder only while Ethernet is connected. Otherwise the
            // returned text says why there is no path.
            ControllerHelper.TestCaseSkip = true;
            if (FWAppObj.FWHost.EthernetConnectionStatus == EthernetConnectionState.CONNECTED)
                ControllerHelper.UpdateDatatoFolder(out FolderPath);
            else
                FolderPath = "Tester communication was not established";
            return FolderPath;
        }

        /// <summary>
        /// Returns the live load value. PutFodTestExecutionStart resets it to 0.
        /// </summary>
        [HttpGet("GetFODcurrentLoad")]
        public double GetFODcurrentLoad()
        {
            return QIHelper._dCurrentLoad;
        }

        /// <summary>
        /// Returns, for each probing channel, a text formula showing how the displayed value is
        /// derived from the measured one. For example, a factor of 2 gives "Meas Val * 2".
        /// </summary>
        [HttpGet("GetMultiplicationfactors")]
        public Dictionary<ProbingChannels, string> GetMultiplicationfactors()
        {
            Dictionary<ProbingChannels, string> Mfactororvalue = new Dictionary<ProbingChannels, string>();
            // A null factor table gives an empty result.
            if (QIHelper.MultipliedFactor_V != null)
            {
                foreach (var mfactor in QIHelper.MultipliedFactor_V)
                {

                    // Only CH1_I_IN can carry an offset term, and only when the offset is
                    // non-zero. Every other channel gets the plain multiplication text.
                    if (mfactor.Key != ProbingChannels.CH1_I_IN)
                        Mfactororvalue.Add(mfactor.Key, "Meas Val * " + mfactor.Value.ToString());
                    else
                    {
                        if (ModuleHelper.RectifiedCurrentOffsetVal != 0)
                        {
                            // The offset is stored in thousandths, so it is shown divided by 1000
                            // and rounded to 4 places. For example, 12.5 is shown as 0.0125.
                            Mfactororvalue.Add(mfactor.Key, "(Meas Val - " + Math.Round((ModuleHelper.RectifiedCurrentOffsetVal / 1000d), 4) + ") * " + mfactor.Value.ToString());
                        }
                        else
                            Mfactororvalue.Add(mfactor.Key, "Meas Val * " + mfactor.Value.ToString());
                    }
                }

            }
            return Mfactororvalue;
        }

        /// <summary>
        /// The User-Agent header is compared with the host's ActiveBroswer string for exact
        /// equality. Any difference, including a different browser version string, shows the
        /// warning.
        /// </summary>
        [HttpGet("GetPolingBucketData")]
        public Dictionary<PolingBucketEnum, object> GetPolingBucketData()
        {
            // A request from a browser other than the active one brings up a warning but still
            // gets its data.
            if (HttpContext.Request.Headers["User-Agent"].ToString() != FWAppObj.FWHost.ActiveBroswer)
                FWAppObj.FWHost.ShowMessage("One or more browsers were requesting data at once, please close other inactive Browsers with tab contains \"localhost:/3003/\"", null, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);

            return ControllerHelper.UpdateBucket();
        }

        [HttpPut("SaveFODTestData")]
        public void SaveFODTestData(FODScreenCapture saveFodDataImg)
        {
            // The image string is passed on unchanged to UpdateFODTestDatatoFolder.
            string FODgraph = saveFodDataImg.img;
            string FODscreenshotname = saveFodDataImg.testCaseName;
            // The screenshot tag is the first five characters of the test case name. Names of four
            // characters or fewer are kept whole with "_" appended. For example, "FOD_12" gives
            // "TC_FOD_1" and "AB" gives "TC_AB_". A null name throws here.
            if (FODscreenshotname.Length > 4)
                FODscreenshotname = FODscreenshotname.Substring(0, 5);
            else
            {

                FODscreenshotname = FODscreenshotname.Substring(0, FODscreenshotname.Length);
                FODscreenshotname += "_";

            }
            ControllerHelper.UpdateFODTestDatatoFolder(FODgraph, "TC_" + FODscreenshotname);

        }

        [HttpPut("PutCoilFilter/{selected_Coil_Filter}")]
        public void PutCoilFilter(string selected_Coil_Filter)
        {
            // _coilType is only used to parse the name. The raw string is what gets stored.
            CoilType _coilType = CoilType.COIL_NOTSELECTED;

            if (selected_Coil_Filter != "All Coils")
            {
                _coilType = EnumHelper.GetEnumFromDescription<CoilType>(selected_Coil_Filter);
            }

            // GetSelectedCoilFilter returns this string unchanged, including "All Coils".
            TeldeVio.QIHelper.CoilFilter = selected_Coil_Filter;
        }

        [HttpGet("GetCoilFilter")]
        public List<string> GetCoilFilter()
        {
            List<string> _coilList = new List<string>();

            // "All Coils" is first in the list, and it is the value PutCoilFilter treats as no
            // coil filter.
            _coilList.Add("All Coils");

            string[] coilNames = new string[Enum.GetValues(typeof(CoilType)).Length];
            coilNames = Enum.GetNames(typeof(CoilType));

            // Coils are listed in the order Enum.GetNames returns them, which follows their
            // underlying values.
            for (int i = 0; i < coilNames.Length; i++)
            {
                CoilType _coilType = (CoilType)Enum.Parse(typeof(CoilType), coilNames[i]);

                // Coil types with an empty description are left out of the filter list.
                if (EnumHelper.GetEnumDescription(_coilType) != "")
                    _coilList.Add(EnumHelper.GetEnumDescription(_coilType));
            }

            return _coilList;
        }

        [HttpGet("GetSelectedCoilFilter")]
        public string GetSelectedCoilFilter()
        {
            return TeldeVio.QIHelper.CoilFilter;
        }

        [HttpGet("GetCapabilities")]
        public GetCapabilitiesModel GetCapabilities()
        {
            // The catch returns this same object. After a failure the caller gets only the fields
            // set before the exception, or an empty model if decoding had not started.
            GetCapabilitiesModel _ReadCaps = new GetCapabilitiesModel();
            // Remembers the app mode, switches to custom mode for the read, and restores it
            // before decoding.
            QIAppMode _selAppMode = TeldeVio.QIHelper.QIAppmode;
            try
            {
                // objgetCap is replaced before the read, so a failed read leaves a new GetDutCap
                // in place rather than the previous values.
                TeldeVio.QIHelper.objgetCap = new GetDutCap();
                ModuleHelper.AllMoiTestList = new Dictionary<QIAppMode, List<TestCaseDetails>>();
                TeldeVio.QIHelper.QIAppmode = QIAppMode.APP_MOI_CUSTOMIZED;
                TeldeVio.QIHelper.CurrentTestID = "";
                FWAppObj.FWHost.RTDataManager.ResetDataManager();
                ModuleHelper.GRLplot.ResetPlot(new List<MeasurementChannels> {
                     MeasurementChannels.CH3_V_COIL,
                     MeasurementChannels.CH4_I_COIL,
                     MeasurementChannels.CH1_I_IN,
                     MeasurementChannels.CH2_V_RECT});
                FWAppObj.FWHost.HostState = HostState.BUSY;
                ControllerHelper.C2Engine.objtesterComm.UpdateCoilMismatchPopup(CoilType.COIL_ANY, true);
                // This is the service name that Stopreadingcapabilities and the end of this method
                // stop.
                ControllerHelper.C2Engine.objtesterComm.Start_Service("ReadCapabilities", null, false, 95);
                // This message blocks until it is dismissed. The packet setup below runs after
                // that.
                FWAppObj.FWHost.ShowMessage("Please remove TPR#1F coil and place the Coil in case of BSUT shutdown's.", ModuleHelper.AppName,
                   MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                ModuleHelper.IsSkip_testCase = false;
                ModuleHelper.ForceStoptestCase = false;

                if (!QIHelper.EnabledCustomMode)
                    ControllerHelper.C3Controller.SetTester_CustomMode();

                ControllerHelper.C3Controller.SetDefaultCustomModeState();
                // The pauses give the tester time to apply each setting before the next command.
                Thread.Sleep(1000);
                ControllerHelper.C3Controller.UpdatepowerProfile(true, true);
                Thread.Sleep(100);
                ControllerHelper.C3Controller.CoilSelection(CoilType.COIL_ANY, true);
                HelperMethods helper = new HelperMethods();
                CustomAPIConfiguration ConfigurationPacket = new CustomAPIConfiguration();
                Thread.Sleep(100);
                ControllerHelper.C3Controller.Disable_Payload();
                // Calls with true and then false in that order.
                ControllerHelper.C3Controller.Disable_Preamble_Checksum(true);
                ControllerHelper.C3Controller.Disable_Preamble_Checksum(false);
                // ConfigList takes the ID/config packets at positions 1 and 2, skipping 0,
                // followed by negotiation packets 0 to 5.
                List<QiPacket> decPkts = helper.GetDefaultIDandCFGpackets(CoilType.COIL_ANY);
                List<QiPacket> negoPkts = helper.GetNegopacketsforReadcaps(CoilType.COIL_ANY);
                List<QiPacket> ConfigList = new List<QiPacket>();
                // Needs at least three ID/config packets and six negotiation packets. Fewer
                // throws, and the catch returns an empty model.
                ConfigList.Add(decPkts[1]);
                ConfigList.Add(decPkts[2]);
                ConfigList.Add(negoPkts[0]);
                ConfigList.Add(negoPkts[1]);
                ConfigList.Add(negoPkts[2]);
                ConfigList.Add(negoPkts[3]);
                ConfigList.Add(negoPkts[4]);
                ConfigList.Add(negoPkts[5]);
                ControllerHelper.C3Controller.PacketConfiguration(true, ConfigList);
                // The full decPkts list, including position 0, goes to the sequence setup. The
                // negotiation packets go to the negotiation phase setup.
                ControllerHelper.C3Controller.CustomPacketSequenceConfiguration(true, Phase_Type.CALIB_2_TO_ID32, decPkts);
                ControllerHelper.C3Controller.NegPhasePacketSeqConfiguration(negoPkts);
                QIMsg decodedidMsg = null, decodedcfgMsg = null;
                // version starts at QI_POST_111 and is overwritten by the wait call's out value.
                QISpecVersion version = QISpecVersion.QI_POST_111;
                // Waits up to 10 by 600 for the ID and config messages. A message that does not
                // arrive stays null and its fields keep their defaults.
                helper.waitforexpectedMsginReadcap(10, 600, out decodedidMsg, out decodedcfgMsg, out version);
                // The app mode is restored before decoding, so the user's mode is back in place
                // even if decoding throws. The catch restores it as well.
                TeldeVio.QIHelper.QIAppmode = _selAppMode;

                if (decodedidMsg != null)
                {
                    QIMsgElement element1 = ControllerHelper.C2Engine.objtesterComm.objhelper.GetQIdecodedElement(decodedidMsg.iMsgElements, MsgDecodedEnum.MAJOR_VERSION);
                    QIMsgElement element12 = ControllerHelper.C2Engine.objtesterComm.objhelper.GetQIdecodedElement(decodedidMsg.iMsgElements, MsgDecodedEnum.MINOR_VERSION);
                    QIMsgElement element13 = ControllerHelper.C2Engine.objtesterComm.objhelper.GetQIdecodedElement(decodedidMsg.iMsgElements, MsgDecodedEnum.MANUFACTURE_CODE);
                    _ReadCaps.MajorVersion = (int)element1.DecodedVal;
                    _ReadCaps.MinorVersion = (int)element12.DecodedVal;
                    // Formats the manufacturer code as upper-case hex padded to four digits. For
                    // example, 42 becomes "0x002A". The metadata lookup below matches on this
                    // exact string.
                    _ReadCaps.ManufacturerCode = "0x" + ((int)element13.DecodedVal).ToString("X").ToUpper().PadLeft(4, '0');
                }
                if (decodedcfgMsg != null)
                {
                    QIMsgElement element2 = ControllerHelper.C2Engine.objtesterComm.objhelper.GetQIdecodedElement(decodedcfgMsg.iMsgElements, MsgDecodedEnum.GUAR_POWER_CAP);
                    QIMsgElement element3 = ControllerHelper.C2Engine.objtesterComm.objhelper.GetQIdecodedElement(decodedcfgMsg.iMsgElements, MsgDecodedEnum.POT_POWER_CAP);
                    QIMsgElement element4 = ControllerHelper.C2Engine.objtesterComm.objhelper.GetQIdecodedElement(decodedcfgMsg.iMsgElements, MsgDecodedEnum.CFG_POWER_CLASS);
                    QIMsgElement element5 = null, element6 = null, element7 = null, element8 = null, element9 = null;
                    // The extra capability fields are decoded only for the post-1.3.2 version.
                    // Older devices leave them false or 0.
                    if (version == QISpecVersion.QI_POST_132)
                    {
                        element5 = ControllerHelper.C2Engine.objtesterComm.objhelper.GetQIdecodedElement(decodedcfgMsg.iMsgElements, MsgDecodedEnum.ADDITIONAL_INFORMATION);
                        element6 = ControllerHelper.C2Engine.objtesterComm.objhelper.GetQIdecodedElement(decodedcfgMsg.iMsgElements, MsgDecodedEnum.PING_DELAY);
                        element7 = ControllerHelper.C2Engine.objtesterComm.objhelper.GetQIdecodedElement(decodedcfgMsg.iMsgElements, MsgDecodedEnum.MAX_POWER_HANDLER_PPDE20);
                        element8 = ControllerHelper.C2Engine.objtesterComm.objhelper.GetQIdecodedElement(decodedcfgMsg.iMsgElements, MsgDecodedEnum.PPDE_NEG_SR_SUPPORT);
                        element9 = ControllerHelper.C2Engine.objtesterComm.objhelper.GetQIdecodedElement(decodedcfgMsg.iMsgElements, MsgDecodedEnum.PPDE_NEG_BUFFER_SIZE);
                    }
                    // The decoded power fields count half-units, so halving gives the value shown.
                    // For example, a decoded 10 becomes 5.
                    _ReadCaps.GuaranteedPower = element2.DecodedVal / 2;
                    _ReadCaps.PotentialPower = element3.DecodedVal / 2;
                    // Wpid is true only when the decoded power class is exactly 1.
                    if (element4.DecodedVal == 1) _ReadCaps.Wpid = true; else _ReadCaps.Wpid = false;
                    if (version == QISpecVersion.QI_POST_132)
                    {
                        if (element5?.DecodedVal == 1) _ReadCaps.AI = true; else _ReadCaps.AI = false;
                        if (element6?.DecodedVal == 1) _ReadCaps.OB = true; else _ReadCaps.OB = false;
                        if (element7?.DecodedVal == 1) _ReadCaps.DupSupport = true; else _ReadCaps.DupSupport = false;
                        if (element8?.DecodedVal == 1) _ReadCaps.NRS = true; else _ReadCaps.NRS = false;
                        if (element9 != null)
                            _ReadCaps.BufferSize = 16 * (int)Math.Pow(2, element9.ParamValue);
                    }
                    // bsutName is copied before the metadata lookup, so it holds the old value
                    // until a match overwrites it.
                    TeldeVio.QIHelper.objgetCap.bsutName = _ReadCaps.bsutName;
                    TeldeVio.QIHelper.objgetCap.majorVersion = _ReadCaps.MajorVersion;
                    TeldeVio.QIHelper.objgetCap.minorVersion = _ReadCaps.MinorVersion;
                    TeldeVio.QIHelper.objgetCap.manufacturerCode = _ReadCaps.ManufacturerCode;
                    TeldeVio.QIHelper.objgetCap.guaranteedPower = _ReadCaps.GuaranteedPower;
                    TeldeVio.QIHelper.objgetCap.potentialPower = _ReadCaps.PotentialPower;
                    TeldeVio.QIHelper.objgetCap.wpid = _ReadCaps.Wpid;
                    TeldeVio.QIHelper.objgetCap.AI = _ReadCaps.AI;
                    TeldeVio.QIHelper.objgetCap.OB = _ReadCaps.OB;
                    TeldeVio.QIHelper.objgetCap.dupSupport = _ReadCaps.DupSupport;
                    TeldeVio.QIHelper.objgetCap.NRS = _ReadCaps.NRS;
                    TeldeVio.QIHelper.objgetCap.BufferSize = _ReadCaps.BufferSize;

                    // The metadata file is read from the application root and is optional. Without
                    // it, bsutName stays as copied above.
                    string metaData = Path.Combine(FWAppObj.FWHost.PropertyBag.AppRoot, "ReadCapsMetaData.json");
                    if (System.IO.File.Exists(metaData))
                    {
                        using (StreamReader sr = new StreamReader(metaData))
                        {
                            string metaDataJson = sr.ReadToEnd();
                            Dictionary<string, string> metaDataContent = JsonConvert.DeserializeObject<Dictionary<string, string>>(metaDataJson);
                            // The metadata file maps names to manufacturer codes. The name
                            // returned is the key for the matching code.
                            if (metaDataContent.ContainsValue(_ReadCaps.ManufacturerCode))
                            {
                                // KeyByValue supplies the name for this code. If several names map
                                // to one code, which one comes back depends on KeyByValue.
                                _ReadCaps.bsutName = TeldeVio.QIHelper.KeyByValue(metaDataContent, _ReadCaps.ManufacturerCode);
                                TeldeVio.QIHelper.objgetCap.bsutName = _ReadCaps.bsutName;
                            }
                        }
                    }
                }

                // The service is stopped only while still BUSY. Stopreadingcapabilities may have
                // ended it already.
                if (FWAppObj.FWHost.HostState == HostState.BUSY)
                {
                    ControllerHelper.C2Engine.objtesterComm.Stop_Service("ReadCapabilities");
                    FWAppObj.FWHost.HostState = HostState.INITIALIZED;
                }
            }
            catch (Exception)
            {
                // Every exception is caught here. The caller gets the partly filled model with no
                // error status.
                TeldeVio.QIHelper.QIAppmode = _selAppMode;
                if (FWAppObj.FWHost.HostState == HostState.BUSY)
                {
                    ControllerHelper.C2Engine.objtesterComm.Stop_Service("ReadCapabilities");
                    FWAppObj.FWHost.HostState = HostState.INITIALIZED;
                }
            }

            return _ReadCaps;
        }

        /// <summary>
        /// Does nothing unless the host is BUSY. It does not check that the BUSY state comes from a
        /// capability read.
        /// </summary>
        [HttpGet("Stopreadingcapabilities")]
        public void Stopreadingcapabilities()
        {
            if (FWAppObj.FWHost.HostState == HostState.BUSY)
            {
                ControllerHelper.C2Engine.objtesterComm.Stop_Service("ReadCapabilities");
                FWAppObj.FWHost.HostState = HostState.INITIALIZED;
            }
        }

        /// <summary>
        /// Changing the FOD spec also overwrites the live app mode with V_1_3 or V_1_2_4, but
        /// leaves the stored SELECTED_CERTIFICATION unchanged.
        /// </summary>
        [HttpPut("PutSelectedFODSpecMode/{IsFOD_1_3Enabled}")]
        public void PutSelectedFODSpecMode(bool IsFOD_1_3Enabled)
        {
            QIHelper.IsFOD_1_3Enabled = IsFOD_1_3Enabled;
            if (IsFOD_1_3Enabled)
                QIHelper.QIAppmode = QIAppMode.V_1_3;
            else
                QIHelper.QIAppmode = QIAppMode.V_1_2_4;
        }

        [HttpGet("GetSaveCertificate")]
        public string GetSaveCertificate()
        {
            string FolderPath = "";
            CertificateEngine objcertEngine = new CertificateEngine();
            AuthMsg Certificatemessage = null;
            // Saves the last D3 certificate message that was captured. If there is none, an empty
            // path is returned.
            for (int msgCount = 0; msgCount < ControllerHelper.C2Engine.objtesterComm.m_StrmSrv.AuthMsgList.Count; msgCount++)
            {
                if (ControllerHelper.C2Engine.objtesterComm.m_StrmSrv.AuthMsgList[msgCount].AuthMsgType == AuthenticationMsgType.CERTIFICATE)
                    Certificatemessage = ControllerHelper.C2Engine.objtesterComm.m_StrmSrv.AuthMsgList[msgCount];
            }
            if (Certificatemessage != null)
                FolderPath = objcertEngine.CreateCertificates(Certificatemessage, CertificateEngine.DUTName, true);

            return FolderPath;
        }

        /// <summary>
        /// Runs a full certificate read. It starts the service, runs TSEQ11 once on any coil with a
        /// fixed load, asks the user to reseat the coil, and waits for messages. It then verifies
        /// the chain and the challenge signature and formats the digests. GetStopreadingCertificate
        /// can stop it from another request.
        /// </summary>
        [HttpGet("GetReadCertificate")]
        public CertificateModel GetReadCertificate(string Dutname)
        {
            CertificateModel CertificateDetails = new CertificateModel();
            CertificateEngine objcertEngine = new CertificateEngine();
            CertificateEngine.DUTName = Dutname;
            AuthMsg Certificatemessage = null, eCC = null, eChallength = null, DigestRev = null;

            // Certificate reading always runs in V1.3 mode. This overwrites the selected app mode.
            TeldeVio.QIHelper.QIAppmode = QIAppMode.V_1_3;
            List<MeasurementChannels> listOfMeasurementChannel = new List<MeasurementChannels>();
            ModuleHelper.AllMoiTestList = new Dictionary<QIAppMode, List<TestCaseDetails>>();
            if (listOfMeasurementChannel == null || listOfMeasurementChannel.Count <= 0)
            {
                listOfMeasurementChannel = new List<MeasurementChannels> {
                    MeasurementChannels.CH2_V_RECT,
                    MeasurementChannels.CH1_I_IN,
                    MeasurementChannels.CH3_V_COIL,
                    MeasurementChannels.CH4_I_COIL };
            }

            ModuleHelper.GRLplot.ResetPlot(listOfMeasurementChannel);
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            FWAppObj.FWHost.HostState = HostState.BUSY;
            ModuleHelper.TestResultSummary.AddTestResultsCount(0, 0, 0, 0, 0);
            // If custom mode is on, the tester is switched to CTS mode for the read. Otherwise the
            // current mode is kept.
            if (QIHelper.EnabledCustomMode)
                ControllerHelper.C3Controller.SetTester_CTS_Mode();

            ControllerHelper.C2Engine.objtesterComm.Start_Service("Read Certificate", null, false, 95);
            // The run is forced to a fixed load and the saved profile is restored straight after.
            DutProfile SavedProfile = QIHelper._dutProfile;
            QIHelper._dutProfile = DutProfile.PROFILE_FIXED_LOAD;
            ControllerHelper.C2Engine.objtesterComm.StartTestCase_V_1_3(1, CoilType.COIL_ANY, SectionID.TSEQ11, false, false, null, false, -1);
            QIHelper._dutProfile = SavedProfile;

            // Caching stays on until the certificate messages are read, and is turned off at the
            // end.
            ControllerHelper.C2Engine.objtesterComm.objTester.EnableCaching(true);
            // The coil is reset first. After a 500 wait the user is prompted, and attach is
            // signalled only once the message is dismissed.
            ControllerHelper.C2Engine.objtesterComm.Pol_UserInteractions(TestAction.RESET, CoilType.COIL_ANY, false);
            ControllerHelper.C2Engine.objtesterComm.WaitFor(500);
            FWAppObj.FWHost.ShowMessage("Please remove and place the Coil to Read Certificates.", ModuleHelper.AppName,
                      MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1,
                      MessageBoxOptions.DefaultDesktopOnly, true);
            ControllerHelper.C2Engine.objtesterComm.Pol_UserInteractions(TestAction.ATTACH, CoilType.COIL_ANY, false);
            // Waits for valid messages after the coil is reattached, bounded by the five-minute
            // delay.
            ControllerHelper.C2Engine.objtesterComm.waitforvalidMsgs(30, ControllerHelper.C2Engine.objtesterComm.QITimingParameters._5_MinutesDelay, ControllerHelper.C2Engine.objtesterComm.iFWmsupdateCount);

            // If a message type appears more than once, the last one wins.
            for (int msgCount = 0; msgCount < ControllerHelper.C2Engine.objtesterComm.m_StrmSrv.AuthMsgList.Count; msgCount++)
            {
                if (ControllerHelper.C2Engine.objtesterComm.m_StrmSrv.AuthMsgList[msgCount].AuthMsgType == AuthenticationMsgType.DIGESTS)
                    DigestRev = ControllerHelper.C2Engine.objtesterComm.m_StrmSrv.AuthMsgList[msgCount];
                if (ControllerHelper.C2Engine.objtesterComm.m_StrmSrv.AuthMsgList[msgCount].AuthMsgType == AuthenticationMsgType.CERTIFICATE)
                    Certificatemessage = ControllerHelper.C2Engine.objtesterComm.m_StrmSrv.AuthMsgList[msgCount];
                if (ControllerHelper.C2Engine.objtesterComm.m_StrmSrv.AuthMsgList[msgCount].AuthMsgType == AuthenticationMsgType.CHALLENGE_AUTH)
                    eCC = ControllerHelper.C2Engine.objtesterComm.m_StrmSrv.AuthMsgList[msgCount];
                if (ControllerHelper.C2Engine.objtesterComm.m_StrmSrv.AuthMsgList[msgCount].AuthMsgType == AuthenticationMsgType.CHALLENGE)
                    eChallength = ControllerHelper.C2Engine.objtesterComm.m_StrmSrv.AuthMsgList[msgCount];
            }

            // CCvalidSigned keeps its default when no certificate was captured.
            if (Certificatemessage != null)
            {
                CertificateDetails.CCvalidSigned = objcertEngine.VerifyCertificateChain(Certificatemessage);
            }

            //Verify Challenge signature
            if (Certificatemessage != null && eCC != null && eChallength != null)
                CertificateDetails.IsChallengeSigValid = objcertEngine.VerifyChallengeAuth(Certificatemessage, eCC, eChallength);

            if (DigestRev != null)
            {
                QIMsgElement DigestData = DigestRev.msgElements.GetMsgElement(MsgDecodedEnum.AUTH_MESSAGE_HASH);
                // The hash payload is shown as one 32-byte line per digest. For example, a 64-byte
                // payload gives two lines. Trailing bytes that do not fill a whole 32-byte line
                // are not shown.
                int numb = DigestData.PayloadBytes.Count / 32;
                string digest = "";
                int Offset = 0;
                for (int no = 0; no < numb; no++)
                {
                    // Each line is BitConverter hex joined by dashes, such as "0A-1B-..." for the
                    // first bytes, with 32 bytes per line.
                    digest += BitConverter.ToString(DigestData.PayloadBytes.GetRange(Offset, 32).ToArray());
                    Offset += 32;
                    digest += "\n";
                }
                CertificateDetails.Digest = digest;
            }

            ControllerHelper.C2Engine.objtesterComm.Stop_Service("Read Certificate");
            ControllerHelper.C2Engine.objtesterComm.objTester.EnableCaching(false);
            FWAppObj.FWHost.HostState = HostState.INITIALIZED;
            return CertificateDetails;
        }

        /// <summary>
        /// Stops the read started by GetReadCertificate, turns off caching and clears the
        /// certificate and capture button flags.
        /// </summary>
        [HttpGet("GetStopreadingCertificate")]
        public void GetStopreadingCertificate()
        {
            ControllerHelper.C2Engine.objtesterComm.Stop_Service("Read Certificate");
            ControllerHelper.C2Engine.objtesterComm.objTester.EnableCaching(false);
            ModuleHelper.btnClickHelper.readCertificate = false;
            ModuleHelper.btnClickHelper.StartCapture = false;
            FWAppObj.FWHost.HostState = HostState.INITIALIZED;
        }

        /// <summary>
        /// Uses the last certificate, challenge-auth and challenge messages captured. If any of the
        /// three is missing, an empty string is returned.
        /// </summary>
        [HttpGet("GetTBSCalculationBytes")]
        public string GetTBSCalculationBytes()
        {
            string TBSBytes = "";
            CertificateEngine objcertEngine = new CertificateEngine();
            AuthMsg Certificatemessage = null, eCC = null, eChallenge = null;

            for (int msgCount = 0; msgCount < ControllerHelper.C2Engine.objtesterComm.m_StrmSrv.AuthMsgList.Count; msgCount++)
            {
                if (ControllerHelper.C2Engine.objtesterComm.m_StrmSrv.AuthMsgList[msgCount].AuthMsgType == AuthenticationMsgType.CERTIFICATE)
                    Certificatemessage = ControllerHelper.C2Engine.objtesterComm.m_StrmSrv.AuthMsgList[msgCount];
                if (ControllerHelper.C2Engine.objtesterComm.m_StrmSrv.AuthMsgList[msgCount].AuthMsgType == AuthenticationMsgType.CHALLENGE_AUTH)
                    eCC = ControllerHelper.C2Engine.objtesterComm.m_StrmSrv.AuthMsgList[msgCount];
                if (ControllerHelper.C2Engine.objtesterComm.m_StrmSrv.AuthMsgList[msgCount].AuthMsgType == AuthenticationMsgType.CHALLENGE)
                    eChallenge = ControllerHelper.C2Engine.objtesterComm.m_StrmSrv.AuthMsgList[msgCount];
            }

            if (Certificatemessage != null && eCC != null && eChallenge != null)
            {
                // Called before the to-be-signed data is built, and its result is not used.
                objcertEngine.VerifyCertificateChain(Certificatemessage);

                TBSBytes = BitConverter.ToString(objcertEngine.CreateTBSData(eCC, eChallenge).ToArray());
                // BitConverter joins bytes with "-". Replacing it puts " 0x" before every byte
                // except the first. For example, bytes 0A 1B become "0A 0x1B".
                TBSBytes = TBSBytes.Replace("-", " 0x");
            }


            return TBSBytes;
        }

        [HttpGet("GetCertificateChainHashBytes")]
        public string GetCertificateChainHashBytes()
        {
            string CertificateChainHashbytes = "";
            CertificateEngine objcertEngine = new CertificateEngine();
            AuthMsg Certificatemessage = null;
            for (int msgCount = 0; msgCount < ControllerHelper.C2Engine.objtesterComm.m_StrmSrv.AuthMsgList.Count; msgCount++)
            {
                if (ControllerHelper.C2Engine.objtesterComm.m_StrmSrv.AuthMsgList[msgCount].AuthMsgType == AuthenticationMsgType.CERTIFICATE)
                {
                    Certificatemessage = ControllerHelper.C2Engine.objtesterComm.m_StrmSrv.AuthMsgList[msgCount];
                }
            }

            if (Certificatemessage != null)
            {
                CertificateChainHashbytes = BitConverter.ToString(objcertEngine.GetCertificateChainHash(Certificatemessage));
                // Uses the same formatting as the TBS bytes. For example, hash bytes AB CD become
                // "AB 0xCD".
                CertificateChainHashbytes = CertificateChainHashbytes.Replace("-", " 0x");
            }
            return CertificateChainHashbytes;
        }

        /// <summary>
        /// The two validator endpoints differ only in which test case list GetTestResult searches
        /// for the name.
        /// </summary>
        [HttpGet("GetValidatorTestExecutionResult/{testName}")]
        public string GetValidatorTestExecutionResult(string testName)
        {
            var retval = "";
            retval = GetTestResult(testName, retval, CustomModeVersion.V_1_3);
            return retval;
        }

        [HttpGet("GetValidatorTestExecutionResult_1_2_4/{testName}")]
        public string GetValidatorTestExecutionResult_1_2_4(string testName)
        {
            var retval = "";
            retval = GetTestResult(testName, retval, CustomModeVersion.V_1_2_4);
            return retval;
        }

        /// <summary>
        /// Finds the test class in QiDataModel by its simple type name and validates it against
        /// every message captured so far. An empty or unknown name returns an empty string.
        /// </summary>
        private static string GetTestResult(string testName, string retval, CustomModeVersion ver)
        {
            if (testName != "")
            {
                // The type search is by simple name only. If two types in QiDataModel share a
                // name, the first one GetTypes returns is used.
                Assembly AT = Assembly.Load("QiDataModel");
                Type T = AT.GetTypes().FirstOrDefault(t => t.Name == testName);
                // The folder PutAutomationTestResult lists, in the platform's form.
                string path = (FWAppObj.FWHost.AppDataFolder + "Report\\UnitTestFiles\\EMUnitTestOutFiles").Replace('\\', Path.DirectorySeparatorChar);

                if (T != null)
                {
                    // The type found must implement iTestCase and have a public parameterless
                    // constructor, or the cast or CreateInstance throws.
                    iTestCase TC = (iTestCase)Activator.CreateInstance(T);
                    if (TC != null)
                    {
                        TC.ObjComm = ControllerHelper.C2Engine.objtesterComm;
                        // The validation helper is built with subtest NONE and COIL_NOTSELECTED
                        // over the full AllQImsgs capture of the stream service.
                        QIvalidationhelper qIvalidationhelper = new QIvalidationhelper(ControllerHelper.C2Engine.objtesterComm.m_StrmSrv.AllQImsgs, ComplianceSubtestEnum.NONE, CoilType.COIL_NOTSELECTED);
                        TC.qIvalidationhelpers.Add(qIvalidationhelper);

                        TestCaseDetails TCDetails = null;
                        // The lookup compares TestCaseEnum names to testName, so the test class
                        // name and the enum member name must be the same.
                        if (ver == CustomModeVersion.V_1_3)
                            TCDetails = ModuleHelper.TestCaseListv1_3.Find(x => x.TestCaseEnum.ToString() == testName);
                        else if (ver == CustomModeVersion.V_1_2_4)
                            TCDetails = ModuleHelper.TestCaseListv124.Find(x => x.TestCaseEnum.ToString() == testName);

                        if (TCDetails != null)
                        {
                            // Validates a deep copy, so the stored test case list is left
                            // unchanged.
                            TC.testCase = TCDetails.DeepCopy<TestCaseDetails>();
                            TC.ValidateTest();
                            var testName_temp = TC.testCase.TestCaseEnum.ToString();
                            // The "TD_" prefix is dropped from both the result text and the output
                            // file name.
                            if (testName_temp.Contains("TD_"))
                                testName_temp = testName_temp.Replace("TD_", "");
                            // For example, TD_X gives "X  -  " followed by its result, and the
                            // file X_EC.json. Replace removes every "TD_" in the name, not only a
                            // leading one.
                            retval = testName_temp + "  -  " + TC.testCase.TestResultObject.TestResult.ToString();

                            string result = JSONSerializer.Serialize(TC.testCase);

                            if (!Directory.Exists(path))
                                Directory.CreateDirectory(path);

                            // Each run overwrites the file for that test name.
                            using (StreamWriter outputFile = new StreamWriter(Path.Combine(path, testName_temp + "_EC.json")))
                            {
                                outputFile.WriteLine(result.ToString());
                            }
                        }
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Passes the request straight to the engine's GererateUnitTestCasesforExercisermode with
        /// no arguments and returns nothing.
        /// </summary>
        [HttpPut("PutAutomationTestResult")]
        public void PutAutomationTestResult()
        {
            ControllerHelper.C2Engine.GererateUnitTestCasesforExercisermode();
        }

    }
}
