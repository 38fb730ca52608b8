using System;

namespace QiDataModel
{
    /// <summary>
    /// Describes a test-case class: its id, description, kind, priority and the spec path it
    /// covers. Informational; the engines find test cases by class name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TestCaseAttribute : Attribute
    {
        public string Id { get; set; }
        public string Description { get; set; }
        public string TestType { get; set; }
        public string Priority { get; set; }
        public string Path { get; set; }
    }
}
