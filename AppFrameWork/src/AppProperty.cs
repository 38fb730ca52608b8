using System;

namespace AppFrameWork
{
    /// <summary>
    /// AppProperty is a container which contains a single value with a name. This can then be used to
    /// pass around the function or process. Containers are useful in mapping properties of graphs or computer controlled hardware
    /// string
    /// int
    /// double
    /// 
    /// </summary>
    public class AppProperty
    {

        #region ATTRIBUTES

        /// <summary>
        /// Min, Max and Value are strings, parsed per Type only during validation. "NA" or any
        /// other unparseable bound means that side is unbounded.
        /// </summary>
        private string m_Default;
        private string m_FormatString;
        private string m_Max;
        private string m_Min;
        private string m_Name;
        private object m_PropertyObject;
        private PropertyType m_Type;
        private bool m_Validate;
        private string m_Value;

        #endregion


        // Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AppProperty" /> class.
        /// </summary>
        public AppProperty()
        {
            // The default instance is a STRING named "NA" with value "NA" and no validation.
            this.Initialize("NA", "NA", PropertyType.STRING, false, "NA", "NA", "");
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="AppProperty" /> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <param name="type">The type.</param>
        /// <param name="validationReq">if set to <c>true</c> [validation req].</param>

        public AppProperty(string name, string value, PropertyType type, bool validationReq)
        {
            this.Initialize(name, value, type, validationReq, "NA", "NA", "");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AppProperty" /> class.
        /// adds an extra object
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <param name="type">The type.</param>
        /// <param name="validationReq">if set to <c>true</c> [validation req].</param>
        /// <param name="obj">The object.</param>
        public AppProperty(string name, string value, PropertyType type, bool validationReq, object obj)
        { 
            this.Initialize(name, value, type, validationReq, "NA", "NA", "");
            this.m_PropertyObject = obj;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AppProperty" /> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <param name="type">The type.</param>
        /// <param name="validationReq">if set to <c>true</c> [validation req].</param>
        /// <param name="minValue">The minimum value.</param>
        /// <param name="maxValue">The maximum value.</param>
        /// <param name="formatString">The format string.
        /// not serialized</param>

        public AppProperty(string name, string value, PropertyType type, bool validationReq, string minValue, string maxValue, string formatString)
        {
            this.Initialize(name, value, type, validationReq, minValue, maxValue, formatString);
            m_FormatString = formatString;
        }


        // Properties

        /// <summary>
        /// Gets or sets the default.
        /// </summary>
        /// <value>
        /// The default.
        /// </value>
        public string Default
        {
            get
            {
                return this.m_Default;
            }
            set
            {
                this.m_Default = value;
            }
        }

        /// <summary>
        /// Gets or sets the format string.
        /// </summary>
        /// <value>
        /// The format string.
        /// </value>
        public string FormatString
        {
            get
            {
                return this.m_FormatString;
            }
            set
            {
                this.m_FormatString = value;

            }
        }

        /// <summary>
        /// Gets or sets the maximum.
        /// </summary>
        /// <value>
        /// The maximum.
        /// </value>
        public string Max
        {
            get
            {
                return this.m_Max;
            }
            set
            {
                this.m_Max = value;
            }
        }
        /// <summary>
        /// Gets or sets the minimum.
        /// </summary>
        /// <value>
        /// The minimum.
        /// </value>
        public string Min
        {
            get
            {
                return this.m_Min;
            }
            set
            {
                this.m_Min = value;
            }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name
        {
            get
            {
                return this.m_Name;
            }
            set
            {
                this.m_Name = value;
            }
        }

        /// <summary>
        /// Gets or sets the property object.
        /// </summary>
        /// <value>
        /// The property object.
        /// </value>
        public object PropertyObject
        {
            get { return this.m_PropertyObject; }
            set { this.m_PropertyObject = value; }
        }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public PropertyType Type
        {
            get
            {
                return this.m_Type;
            }
            set
            {
                this.m_Type = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [validate].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [validate]; otherwise, <c>false</c>.
        /// </value>
        public bool Validate
        {
            get
            {
                return this.m_Validate;
            }
            set
            {
                this.m_Validate = value;
            }
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public string Value
        {
            get
            {
                return this.m_Value;
            }
            set
            {
                // An invalid value is dropped silently here, whereas Update throws. With Validate
                // off, any value is kept.
                bool valid = this.ValidateValue(value);
                if (valid)
                {
                    m_Value = value;
                }
            }
        }

        // Methods

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <param name="type">The type.</param>
        /// <param name="validationReq">if set to <c>true</c> [validation req].</param>
        /// <param name="minValue">The minimum value.</param>
        /// <param name="maxValue">The maximum value.</param>
        /// <param name="formatString">The format string.</param>
        public void Initialize(string name, string value, PropertyType type, bool validationReq, string minValue, string maxValue, string formatString)
        {
            // AppProperty Initializer.
            this.m_Name = name;
            this.m_Value = value;
            this.m_Type = type;
            this.m_Validate = validationReq;
            this.m_Min = minValue;
            this.m_Max = maxValue;
            //       'Validate against the type constraints before accepting the parameter.  If
            //       'we don't do this, it will be difficult to debug type errors.
            if (validationReq)
            {
                // This runs only after type and bounds are set, because ValidateValue reads them.
                // An invalid initial value throws instead of being stored.
                bool x = this.ValidateValue(m_Value);
                if (!x)
                {
                    throw new ArgumentOutOfRangeException("Parameter name: " + name + ", Value : " + value + ", Min value: " + minValue + ", max Value: " + maxValue);
                }
            }
           

                this.m_FormatString = formatString;

            // Initialize always clears Default, so calling it again on an existing instance loses
            // the default.
            this.m_Default = "";
        }


        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <returns></returns>
        public string GetValue()
        {
            //Return value to pass around for this parameter
            return this.m_Value;
        }

        /// <summary>
        /// Updates the value as string
        /// </summary>
        /// <param name="val">The value.</param>
        /// <returns>true if updated else false</returns>
        public bool Update(string val)
        {

            if (m_Validate)
            {
                if (!this.ValidateValue(val))
                {
                    throw new ArgumentOutOfRangeException("Parameter name: " + m_Name + ", Value : " + m_Value + ", Min value: " + m_Min + ", max Value: " + m_Max);
                }
            }
            // The value is replaced only after validation has passed.
            m_Value = val;
            return true;
        }

        /// <summary>
        /// Validates the value
        /// </summary>
        /// <param name="val">The value.</param>
        /// <returns>if validation is true then checks for the current value value</returns>
        public bool ValidateValue(string val)
        {

            bool isValid = false;

            {
                // With validation off, every value passes, null included.
                if (!this.m_Validate)
                {
                    return true;
                }
                switch (this.m_Type)
                {
                    case PropertyType.BOOL:
                        {
                            bool xx = false;
                            // bool.TryParse accepts "true" or "false" in any case, e.g. "True"
                            // passes but "1" does not.
                            isValid = bool.TryParse(val, out xx);
                        }
                        break;
                    case PropertyType.DOUBLE:
                        {
                            double x;
                            // double.TryParse uses the current culture, so whether "1,5" or "1.5"
                            // parses depends on the machine.
                            isValid = double.TryParse(val, out x);
                            if (isValid & this.m_Validate)
                            {
                                double Min2 = 0;
                                double Max2= 0;
                                // An unparseable bound becomes NaN and is skipped. Bounds are
                                // inclusive: with Min "0" and Max "10", both 0 and 10 pass and
                                // 10.5 fails.
                                if (!double.TryParse(this.m_Min, out Min2)) Min2 = double.NaN;
                                if (!double.TryParse(this.m_Max, out Max2)) Max2 = double.NaN;
                                if (!double.IsNaN(Min2))
                                {
                                    if (x < Min2)
                                    {
                                        isValid = false;
                                    }
                                }
                                if (isValid )
                                {
                                    if (!double.IsNaN(Max2))
                                    { 
                                        
                                        if (x > Max2)
                                        {
                                            isValid = false;
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    case PropertyType.FLOAT:
                        {
                            float x;
                            isValid = float.TryParse(val, out x);
                            if (isValid && this.m_Validate)
                            {
                                float Min2 = 0;
                                float Max2 = 0;
                                if (!float.TryParse(this.m_Min, out  Min2)) Min2 = float.NaN;
                                if (!float.TryParse(this.m_Max, out  Max2)) Max2 = float.NaN;
                                if (!float.IsNaN(Min2))
                                {
                                    if (x < Min2)
                                    {
                                        isValid = false;
                                    }
                                }
                                if (isValid)
                                {
                                    if (!float.IsNaN(Max2))
                                    {
                                        if (x > Max2)
                                        {
                                            isValid = false;
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    case PropertyType.INT:
                        {
                            int x;
                            isValid = int.TryParse(val, out x);
                            if (isValid && this.m_Validate)
                            {
                                int Min2 = 0;
                                int Max2 = 0;
                                // An INT bound that is not a whole number, e.g. "2.5", is ignored.
                                // A value such as "5.0" fails the parse itself.
                                if (int.TryParse(this.m_Min, out Min2))
                                {
                                    if (x < (Min2))
                                    {
                                        isValid = false;
                                    }
                                }

                                if (isValid && (int.TryParse(this.m_Max, out Max2)))
                                {
                                    if (x > Max2)
                                    {
                                        isValid = false;
                                    }
                                }
                            }
                        }

                        break;
                    case PropertyType.DIRECTORY_PATH:
                        // directory path are little different as it  is not just sting but a valid OS path, validations
                        // when require needs to be checked
                        try
                        {
                            // Directory.Exists returns false for null or malformed paths rather
                            // than throwing. The catch turns any other exception into a failed
                            // check.
                            isValid = System.IO.Directory.Exists(val);
                        }
                        catch (Exception)
                        {
                            isValid = false;
                        }
                        break;
                    case PropertyType.FILE_PATH:
                        // directory path are little different as it  is not just a sting but valid OS path, validations
                        try
                        {
                            
                            // Only an existing file passes, so validation depends on the file
                            // system at the moment of the call.
                            isValid = System.IO.File.Exists(val);
                        }
                        catch (Exception)
                        {
                            isValid = false;
                        }
                        break;
                    default:
                        // STRING and any other type accept every value, including null.
                        isValid = true;       // general string / anything cases
                        break;
                }
                return isValid;
            }
        }

    }
}
