/*
 * Edits one numeric or boolean member of another object through reflection, shown as a row with a
 * title, an editor and a unit label. Link stores the object and the member name. Initial resolves
 * the name to a public property or, failing that, an instance field, picks a data type, and loads
 * the current value into a checkbox for booleans or a text box otherwise. The control is enabled
 * only when both the member and its type are known. Editing changes only the editor; the object is
 * written only when Apply passes the editor text to SetValue, which parses it for that data type
 * and sets the member. ValueChanged is raised on each editor change and at the end of every
 * Initial.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Reflection;
using System.Windows.Forms;

namespace mjControls
{
    /// <summary>
    /// The control starts disabled and stays that way until Link resolves a supported member;
    /// calling Link again replaces the target, so one instance edits one member at a time.
    /// </summary>
    public class ControlParamSetting : UserControl
    {
        #region parameter enume =====
        /// <summary>
        /// Records whether the linked name resolved to a property or a field; SetValue and GetValue
        /// branch on it to pick the reflection call, and Unknown makes both return false.
        /// </summary>
        private enum ParamType
        {
            Unknown = -1,
            Property = 0,
            Field,
        }

        /// <summary>
        /// Chooses the parse in SetValue, the format in GetValue and the editor shown: Boolean uses
        /// the checkbox and every other known type uses the text box.
        /// </summary>
        private enum ParamDataType
        {
            Unknown = -1,
            Boolean = 0,
            Int16,
            Int32,
            Int64,
            UInt16,
            UInt32,
            UInt64,
            Double,
            Single,
        }
        #endregion

        #region declare variable ======
        /// <summary>
        /// Object whose member is edited; null until Link, and set back to null by Unlink.
        /// </summary>
        private object m_structure;
        /// <summary>
        /// Looked up again by reflection on each read and write rather than cached as a
        /// PropertyInfo or FieldInfo.
        /// </summary>
        private string m_param_name;
        private ParamType m_param_type;
        /// <summary>
        /// Together with m_param_type, decides whether the control is enabled; both must be other
        /// than Unknown.
        /// </summary>
        private ParamDataType m_param_data_type;
        #endregion

        /// <summary>
        /// Owns the tooltip, so Dispose releases it along with the container.
        /// </summary>
        private IContainer components;
        private Label LLTitle;
        private TextBox TBSetting;
        private Label LLUnit;
        /// <summary>
        /// Placed over part of the text box's area; after Initial only one of the two editors is
        /// visible.
        /// </summary>
        private CheckBox CBSetting;
        /// <summary>
        /// Set by Apply to the text last written successfully, on whichever editor was used.
        /// </summary>
        private ToolTip TTSetting;

        /// <summary>
        /// Handlers can run several times during one Link, because Initial's own assignments to the
        /// editors raise it before Initial raises it again at its end.
        /// </summary>
        public event EventHandler ValueChanged;
        #region initial and finalize
        /// <summary>
        /// Builds the child controls first, because InitialData's disable applies to the control
        /// with its children.
        /// </summary>
        public ControlParamSetting()
        {
            InitializeComponent();
            InitialData();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Uses fixed pixel positions with AutoScaleMode None, so children do not rescale with the
        /// font. The title stretches with the control, while the editors and the unit label stay
        /// anchored to the right edge.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            LLTitle = new Label();
            TBSetting = new TextBox();
            LLUnit = new Label();
            CBSetting = new CheckBox();
            TTSetting = new ToolTip(components);
            this.SuspendLayout();
            // LLTitle
            LLTitle.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            LLTitle.Font = new Font("微軟正黑體", 12F);
            LLTitle.Location = new Point(1, 5);
            LLTitle.Name = "LLTitle";
            LLTitle.Size = new Size(283, 34);
            LLTitle.TabIndex = 0;
            LLTitle.Text = "名稱";
            LLTitle.TextAlign = ContentAlignment.MiddleRight;
            // TBSetting
            TBSetting.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            TBSetting.Font = new Font("微軟正黑體", 12F);
            TBSetting.Location = new Point(282, 4);
            TBSetting.Margin = new Padding(3, 4, 3, 4);
            TBSetting.Name = "TBSetting";
            TBSetting.Size = new Size(99, 29);
            TBSetting.TabIndex = 1;
            TBSetting.TextChanged += new EventHandler(TBSetting_TextChanged);
            // LLUnit
            LLUnit.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            LLUnit.Font = new Font("微軟正黑體", 10F);
            LLUnit.Location = new Point(383, 5);
            LLUnit.Name = "LLUnit";
            LLUnit.Size = new Size(63, 34);
            LLUnit.TabIndex = 2;
            LLUnit.Text = "單位";
            LLUnit.TextAlign = ContentAlignment.MiddleLeft;
            // CBSetting
            CBSetting.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            CBSetting.AutoSize = true;
            CBSetting.Font = new Font("微軟正黑體", 12F);
            CBSetting.Location = new Point(290, 13);
            CBSetting.Name = "CBSetting";
            CBSetting.Size = new Size(15, 14);
            CBSetting.TabIndex = 3;
            CBSetting.UseVisualStyleBackColor = true;
            CBSetting.CheckedChanged += new EventHandler(CBSetting_CheckedChanged);
            // ControlParamSetting
            this.AutoScaleMode = AutoScaleMode.None;
            this.Controls.Add(CBSetting);
            this.Controls.Add(LLUnit);
            this.Controls.Add(TBSetting);
            this.Controls.Add(LLTitle);
            this.Font = new Font("微軟正黑體", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(136)));
            this.Margin = new Padding(3, 4, 3, 4);
            this.Name = "ControlParamSetting";
            this.Size = new Size(447, 44);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
        #region properties setting ==================================
        /// <summary>
        /// Passes straight through to the title label's text; the control stores no copy.
        /// </summary>
        [Category("ralrarex"), Description("Title"), RefreshProperties(RefreshProperties.Repaint)]
        public string Title
        {
            get { return (LLTitle.Text); }
            set { LLTitle.Text = value; }
        }
        /// <summary>
        /// The same pass-through, for the unit label to the right of the editor.
        /// </summary>
        [Category("ralrarex"), Description("Unit"), RefreshProperties(RefreshProperties.Repaint)]
        public string Unit
        {
            get { return (LLUnit.Text); }
            set { LLUnit.Text = value; }
        }
        /// <summary>
        /// Reads or sets the editor only; the linked member changes only when Apply runs.
        /// </summary>
        public string Value
        {
            get
            {
                // For Boolean this is the checkbox state as "True" or "False"; otherwise it is the
                // raw text box text, which is also what an unlinked control returns.
                if (m_param_data_type == ParamDataType.Boolean)
                    return (CBSetting.Checked.ToString());
                else
                    return (TBSetting.Text);
            }
            set
            {
                if (m_param_data_type == ParamDataType.Boolean)
                {
                    bool b = false;
                    // Text that bool.TryParse rejects, such as "yes", leaves the checkbox as it
                    // was; case is ignored, so "true" and "TRUE" both check it.
                    if (bool.TryParse(value, out b))
                    {
                        CBSetting.Checked = b;
                    }
                }
                else
                {
                    // Stored without validation; a bad number is caught only when Apply parses it.
                    TBSetting.Text = value;
                }
            }
        }
        #endregion
        #region public methods ============
        /// <summary>
        /// Initial then resolves the name and loads the value, overwriting or clearing what the
        /// editors held for an earlier target.
        /// </summary>
        public void Link(object structure, string param_name)
        {
            m_structure = structure;
            m_param_name = param_name;
            Initial();
        }

        /// <summary>
        /// With a null object, Initial resolves to Unknown, disables the control and still raises
        /// ValueChanged.
        /// </summary>
        public void Unlink()
        {
            m_structure = null;
            m_param_name = "";
            m_param_type = ParamType.Unknown;
            m_param_data_type = ParamDataType.Unknown;
            TBSetting.Text = "";
            CBSetting.Checked = false;
            Initial();
        }

        /// <summary>
        /// On a failed write, such as "70000" for a UInt16 member or "1.5" for an Int32 one,
        /// nothing is stored, the editor keeps its text and the tooltip keeps the last applied
        /// value.
        /// </summary>
        public void Apply()
        {
            string txt = "";
            if (m_param_data_type == ParamDataType.Boolean)
            {
                txt = CBSetting.Checked.ToString();
            }
            else
            {
                txt = TBSetting.Text;
            }
            // The tooltip changes only after the member has accepted the value.
            if (SetValue(txt))
            {
                if (m_param_data_type == ParamDataType.Boolean)
                {
                    TTSetting.SetToolTip(CBSetting, txt);
                }
                else
                {
                    TTSetting.SetToolTip(TBSetting, txt);
                }
            }
        }
        #endregion

        #region private methods ===========
        /// <summary>
        /// Leaves the control unlinked and disabled, so it cannot be edited before Link.
        /// </summary>
        private void InitialData()
        {
            m_structure = null;
            m_param_name = "";
            m_param_type = ParamType.Unknown;
            m_param_data_type = ParamDataType.Unknown;
            this.Enabled = false;
        }

        /// <summary>
        /// Runs after every Link and Unlink, in this order: resolve the member, map its type, load
        /// the value, choose the editor and enabled state, then raise ValueChanged.
        /// </summary>
        private void Initial()
        {
            PropertyInfo pif = null;
            FieldInfo fif = null;
            // A null object or a null or empty name skips reflection and ends Unknown like a name
            // that matches nothing, so GetProperty is never called with an empty name.
            if (m_structure != null && !string.IsNullOrEmpty(m_param_name))
            {
                pif = m_structure.GetType().GetProperty(m_param_name);
                // Fields are searched among instance members, public or not.
                fif = m_structure.GetType().GetField(m_param_name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            }
            // A property wins over a field of the same name, because the field branch runs only
            // when no property was found.
            if (pif != null)
            {
                m_param_type = ParamType.Property;
                // Nullable and plain forms map to the same data type, so a bool? property shows as
                // a checkbox. A null value makes GetValue fail, and the editors are cleared.
                if (pif.PropertyType == typeof(bool) || pif.PropertyType == typeof(bool?))
                    m_param_data_type = ParamDataType.Boolean;
                else if (pif.PropertyType == typeof(Int16) || pif.PropertyType == typeof(Int16?))
                    m_param_data_type = ParamDataType.Int16;
                else if (pif.PropertyType == typeof(Int32) || pif.PropertyType == typeof(Int32?))
                    m_param_data_type = ParamDataType.Int32;
                else if (pif.PropertyType == typeof(Int64) || pif.PropertyType == typeof(Int64?))
                    m_param_data_type = ParamDataType.Int64;
                else if (pif.PropertyType == typeof(UInt16) || pif.PropertyType == typeof(UInt16?))
                    m_param_data_type = ParamDataType.UInt16;
                else if (pif.PropertyType == typeof(UInt32) || pif.PropertyType == typeof(UInt32?))
                    m_param_data_type = ParamDataType.UInt32;
                else if (pif.PropertyType == typeof(UInt64) || pif.PropertyType == typeof(UInt64?))
                    m_param_data_type = ParamDataType.UInt64;
                else if (pif.PropertyType == typeof(Double) || pif.PropertyType == typeof(Double?))
                    m_param_data_type = ParamDataType.Double;
                else if (pif.PropertyType == typeof(float) || pif.PropertyType == typeof(float?))
                    m_param_data_type = ParamDataType.Single;
                else
                    m_param_data_type = ParamDataType.Unknown;
            }
            else if (fif != null)
            {
                m_param_type = ParamType.Field;
                if (fif.FieldType == typeof(bool) || fif.FieldType == typeof(bool?))
                    m_param_data_type = ParamDataType.Boolean;
                else if (fif.FieldType == typeof(Int16) || fif.FieldType == typeof(Int16?))
                    m_param_data_type = ParamDataType.Int16;
                else if (fif.FieldType == typeof(Int32) || fif.FieldType == typeof(Int32?))
                    m_param_data_type = ParamDataType.Int32;
                else if (fif.FieldType == typeof(Int64) || fif.FieldType == typeof(Int64?))
                    m_param_data_type = ParamDataType.Int64;
                else if (fif.FieldType == typeof(UInt16) || fif.FieldType == typeof(UInt16?))
                    m_param_data_type = ParamDataType.UInt16;
                else if (fif.FieldType == typeof(UInt32) || fif.FieldType == typeof(UInt32?))
                    m_param_data_type = ParamDataType.UInt32;
                else if (fif.FieldType == typeof(UInt64) || fif.FieldType == typeof(UInt64?))
                    m_param_data_type = ParamDataType.UInt64;
                else if (fif.FieldType == typeof(Double) || fif.FieldType == typeof(Double?))
                    m_param_data_type = ParamDataType.Double;
                else if (fif.FieldType == typeof(float) || fif.FieldType == typeof(float?))
                    m_param_data_type = ParamDataType.Single;
                else
                    m_param_data_type = ParamDataType.Unknown;
            }
            else
            {
                m_param_type = ParamType.Unknown;
                m_param_data_type = ParamDataType.Unknown;
            }
            if (m_param_type != ParamType.Unknown && m_param_data_type != ParamDataType.Unknown)
            {
                string txt = "";
                // When the member reads as null or the read throws, the editors are cleared, so
                // Apply cannot write the value that an earlier Link left in them.
                if (GetValue(out txt))
                {
                    if (m_param_data_type == ParamDataType.Boolean)
                    {
                        bool b;
                        // GetValue formats booleans as "True" or "False", which this parse
                        // accepts.
                        bool.TryParse(txt, out b);
                        CBSetting.Checked = b;
                    }
                    else
                    {
                        TBSetting.Text = txt;
                    }
                }
                else
                {
                    TBSetting.Text = "";
                    CBSetting.Checked = false;
                }
            }
            // An unresolved name, or a member of an unmapped type such as string or decimal,
            // disables the whole row and shows an empty text box.
            if (m_param_type == ParamType.Unknown || m_param_data_type == ParamDataType.Unknown)
            {
                this.Enabled = false;
                CBSetting.Visible = false;
                TBSetting.Visible = true;
                TBSetting.Text = "";
            }
            else
            {
                if (m_param_data_type == ParamDataType.Boolean)
                {
                    this.Enabled = true;
                    CBSetting.Visible = true;
                    TBSetting.Visible = false;
                }
                else
                {
                    this.Enabled = true;
                    CBSetting.Visible = false;
                    TBSetting.Visible = true;
                }
            }
            // Raised even when nothing resolved, so handlers also hear about Unlink.
            if (ValueChanged != null)
                ValueChanged(this, new EventArgs());
        }

        /// <summary>
        /// Returns false when unlinked, when the text does not parse, or when the set throws, for
        /// example on a property without a set accessor; true means the member now holds the parsed
        /// value, apart from the Single shortcut below.
        /// </summary>
        private bool SetValue(string value)
        {
            if (m_param_type == ParamType.Unknown) return (false);
            if (m_param_data_type == ParamDataType.Unknown) return (false);
            object o = null;
            switch (m_param_data_type)
            {
                case ParamDataType.Boolean:
                    {
                        bool b;
                        // A failed parse leaves o null, which the check after the switch turns
                        // into a false return; every case works the same way.
                        if (bool.TryParse(value, out b))
                        {
                            o = b;
                        }
                        break;
                    }
                case ParamDataType.Int16:
                    {
                        Int16 i;
                        if (Int16.TryParse(value, out i))
                        {
                            o = i;
                        }
                        break;
                    }
                case ParamDataType.Int32:
                    {
                        Int32 i;
                        if (Int32.TryParse(value, out i))
                        {
                            o = i;
                        }
                        break;
                    }
                case ParamDataType.Int64:
                    {
                        Int64 i;
                        if (Int64.TryParse(value, out i))
                        {
                            o = i;
                        }
                        break;
                    }
                case ParamDataType.UInt16:
                    {
                        UInt16 i;
                        // Unsigned parsing rejects a leading minus, so "-1" fails instead of being
                        // written.
                        if (UInt16.TryParse(value, out i))
                        {
                            o = i;
                        }
                        break;
                    }
                case ParamDataType.UInt32:
                    {
                        UInt32 i;
                        if (UInt32.TryParse(value, out i))
                        {
                            o = i;
                        }
                        break;
                    }
                case ParamDataType.UInt64:
                    {
                        UInt64 i;
                        if (UInt64.TryParse(value, out i))
                        {
                            o = i;
                        }
                        break;
                    }
                case ParamDataType.Double:
                    {
                        Double i;
                        // Parses with the current culture's separators and accepts thousands
                        // separators, so under a culture that uses a comma for thousands,
                        // "1,000.5" gives 1000.5.
                        if (Double.TryParse(value, out i))
                        {
                            o = i;
                        }
                        break;
                    }
                case ParamDataType.Single:
                    {
                        Single i;
                        string shown;
                        // Text still as GetValue shows it keeps the member's own value, which the
                        // three decimals may have rounded.
                        if (GetValue(out shown) && shown == value) return (true);
                        if (Single.TryParse(value, out i))
                        {
                            o = i;
                        }
                        break;
                    }
            }
            // o now holds a boxed value of the mapped type, which reflection also accepts for a
            // member declared as the nullable form of that type.
            if (o == null) return (false);
            bool b_ok = false;
            if (m_param_type == ParamType.Property)
            {
                // Resolved again by name rather than reused from Initial.
                PropertyInfo pif = m_structure.GetType().GetProperty(m_param_name);
                if (pif != null)
                {
                    try
                    {
                        pif.SetValue(m_structure, o, null);
                        b_ok = true;
                    }
                    catch { }
                }
            }
            else if (m_param_type == ParamType.Field)
            {
                FieldInfo fif = m_structure.GetType().GetField(m_param_name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (fif != null)
                {
                    try
                    {
                        fif.SetValue(m_structure, o);
                        b_ok = true;
                    }
                    catch { }
                }
            }
            return (b_ok);
        }

        /// <summary>
        /// Returns false with an empty string when unlinked, when the read throws, or when the
        /// member holds null, as a nullable member without a value does.
        /// </summary>
        private bool GetValue(out string value)
        {
            value = "";
            if (m_param_type == ParamType.Unknown) return (false);
            if (m_param_data_type == ParamDataType.Unknown) return (false);
            object o = null;
            if (m_param_type == ParamType.Property)
            {
                PropertyInfo pif = m_structure.GetType().GetProperty(m_param_name);
                if (pif != null)
                {
                    try
                    {
                        o = pif.GetValue(m_structure, null);
                    }
                    catch { }
                }
            }
            else if (m_param_type == ParamType.Field)
            {
                FieldInfo fif = m_structure.GetType().GetField(m_param_name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (fif != null)
                {
                    try
                    {
                        o = fif.GetValue(m_structure);
                    }
                    catch { }
                }
            }
            // The casts below unbox to the type picked in Initial; a boxed nullable that has a
            // value arrives as its underlying type, so the same casts serve both forms.
            if (o == null) return (false);
            switch (m_param_data_type)
            {
                case ParamDataType.Boolean:
                    value = ((bool)o).ToString();
                    break;
                case ParamDataType.Int16:
                    value = ((Int16)o).ToString();
                    break;
                case ParamDataType.Int32:
                    value = ((Int32)o).ToString();
                    break;
                case ParamDataType.Int64:
                    value = ((Int64)o).ToString();
                    break;
                case ParamDataType.UInt16:
                    value = ((UInt16)o).ToString();
                    break;
                case ParamDataType.UInt32:
                    value = ((UInt32)o).ToString();
                    break;
                case ParamDataType.UInt64:
                    value = ((UInt64)o).ToString();
                    break;
                case ParamDataType.Double:
                    // Double uses the round-trip format and the parse in SetValue uses the current
                    // culture, so the shown text parses back to the same value under that culture.
                    value = ((Double)o).ToString("R");
                    break;
                case ParamDataType.Single:
                    // Single values are shown with three decimals, so 1.23456f appears as "1.235".
                    // Applying that text unedited keeps 1.23456f (see SetValue); edited text is
                    // written as typed.
                    value = ((Single)o).ToString("0.000");
                    break;
            }
            // Reached for every known data type, because the switch has a case for each type
            // Initial can assign.
            return (true);
        }
        #endregion

        /// <summary>
        /// Fires on programmatic assignments too, such as Initial loading the value, and not only
        /// on typing.
        /// </summary>
        private void TBSetting_TextChanged(object sender, EventArgs e)
        {
            if (ValueChanged != null)
                ValueChanged(this, new EventArgs());
        }

        /// <summary>
        /// Also fires when Value or Initial sets Checked, but only if the state actually changes.
        /// </summary>
        private void CBSetting_CheckedChanged(object sender, EventArgs e)
        {
            if (ValueChanged != null)
                ValueChanged(this, new EventArgs());
        }

    }
}
