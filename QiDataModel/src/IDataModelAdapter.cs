/*
 * Supplies report-control objects through the adapter's factory; their two properties cast the
 * first two entries of the inherited model array to the Qi model and its template type.
 */
using AppFrameWork;
using System;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace QiDataModel
{
    #region /* Data Model Adapter Implementation */

    public class QiDataModelAdapter : IDataModelAdapter
    {
        public ReportControlDataModel CreateNewReportCtrlInstance()
        {
            return ReportControlDataModel.NewReportCtrlInstance();
        }
    }

    /* Report Generation Object Class Adapter */
    public class ReportControlDataModel : FrameworkAdapter.ReportControlDataModel
    {
        /// <summary>
        /// Slot 0 must hold a QiDataModel; any other object makes this cast throw
        /// InvalidCastException.
        /// </summary>
        public QiDataModel QiDataModelDB { get { return (QiDataModel)this.m_objDataModels[0]; } }

        /// <summary>
        /// Slot 1 is read as the base Datamodel, so a QiDataModel there also passes.
        /// </summary>
        public Datamodel DataModelTemplate { get { return (Datamodel)this.m_objDataModels[1]; } }

        public static ReportControlDataModel NewReportCtrlInstance()
        {
            return new ReportControlDataModel();
        }
    }

    #endregion /* Data Model Adapter Implementation */

    #region /* Data Model Entity Implementation */

    /// <summary>
    /// XmlInclude lets XmlSerializer recognize QITestResult objects when writing or reading this
    /// model.
    /// </summary>
    [XmlInclude(typeof(QITestResult))]
    [XmlRoot(ElementName = "Data", Namespace = "http://www.wirelesspowerconsortium.com/data-model/qi/1.1")]
    public class QiDataModel : Datamodel
    {
    }
    #endregion /* Data Model Entity Implementation */
}
