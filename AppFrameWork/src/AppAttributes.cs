using System;

namespace AppFrameWork
{
    /// <summary>
    /// Marks an instrument interface member that a remote script may call.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class RunScriptAttribute : Attribute
    {
        public bool IsScriptable { get; private set; }
        public RunScriptAttribute(bool isScriptable)
        {
            IsScriptable = isScriptable;
        }
    }

    /// <summary>
    /// Names a receiver calibration parameter: its key, display label, unit and whether the member sets ("Set") or reads ("Get") it.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class RxCalParamAttribute : Attribute
    {
        public string Key { get; private set; }
        public string Label { get; private set; }
        public string Unit { get; private set; }
        public string Access { get; private set; }
        public RxCalParamAttribute(string key, string label, string unit, string access)
        {
            Key = key;
            Label = label;
            Unit = unit;
            Access = access;
        }
    }

    /// <summary>
    /// Base of the coil attributes: a text value carried on a CoilType member, read by EnumHelper.
    /// </summary>
    public abstract class CoilAttribute : Attribute
    {
        public string Value { get; private set; }
        protected CoilAttribute(string value)
        {
            Value = value;
        }
    }

    /// <summary>Rectified voltage of a test coil, in volts.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class CoilVoltageAttribute : CoilAttribute
    {
        public CoilVoltageAttribute(string value) : base(value) { }
    }

    /// <summary>Modulation element of a test coil ("22nF", "33ohms", ...).</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class CoilModulationAttribute : CoilAttribute
    {
        public CoilModulationAttribute(string value) : base(value) { }
    }

    /// <summary>Load of a test coil during the ping phase, in ohms.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class CoilLoadAttribute : CoilAttribute
    {
        public CoilLoadAttribute(string value) : base(value) { }
    }

    /// <summary>Load of a test coil during the power transfer phase, in ohms.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class PTPhaseLoadAttribute : CoilAttribute
    {
        public PTPhaseLoadAttribute(string value) : base(value) { }
    }

    /// <summary>Received power offset of a test coil ("175", "150:175", "160:175,250,375").</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class RPOffsetAttribute : CoilAttribute
    {
        public RPOffsetAttribute(string value) : base(value) { }
    }
}
