/*
 * Tests ControlParamSetting with xUnit. Each test gets a fresh instance: its constructor puts one
 * row on a shown form and counts the row's ValueChanged events, and Dispose closes the form. Tests
 * link the row to members of the local Settings. They then inspect the child TextBox or CheckBox,
 * the row's Enabled state, Value, the tooltip, and whether Apply wrote the member. The expected
 * rules are that Value only changes the editor, and that Apply alone writes back, skipping text
 * that does not parse or fit.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace mjControls.Tests
{
    /// <summary>
    /// Covers fields, properties, a private field and nullable members, with some values at their
    /// type's limit, so one row type is tested against each member kind.
    /// </summary>
    public class Settings
    {
        public Int16 Short = -3;
        private int hidden = 42;
        public long Long { get; set; } = 1234567890123;
        public ushort UShort = 65535;
        public uint? UIntOrNull = 7;
        public ulong ULong = ulong.MaxValue;
        public double Ratio = 2.5;
        public float Gain = 1.23456f;
        public bool Active { get; set; } = true;
        public bool? Flag = false;
        public string Name = "x";
    }

    public class ControlParamSettingTests : IDisposable
    {
        private readonly Form form = new Form();
        private readonly ControlParamSetting row = new ControlParamSetting();
        private readonly Settings settings = new Settings();
        private int changes;

        public ControlParamSettingTests()
        {
            form.Controls.Add(row);
            // Showing the form matters because Control.Visible reads false while any parent is
            // hidden, so the visibility asserts would fail.
            form.Show();
            row.ValueChanged += (s, e) => changes++;
        }

        public void Dispose()
        {
            form.Dispose();
        }

        /// <summary>
        /// Single throws unless the row holds exactly one editor of that type, so every use also
        /// checks the row's make-up.
        /// </summary>
        private TextBox Box { get { return (row.Controls.OfType<TextBox>().Single()); } }
        private CheckBox Check { get { return (row.Controls.OfType<CheckBox>().Single()); } }

        private string ToolTipOf(Control editor)
        {
            // The tooltip sits in a non-public field reached by reflection; if that field is
            // renamed, GetField returns null and the test throws.
            var tip = (ToolTip)typeof(ControlParamSetting).GetField("TTSetting", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(row);
            return (tip.GetToolTip(editor));
        }

        [Fact]
        public void ShowRow_TitleAndUnitShowBesideTheEditor()
        {
            row.Title = "Speed";
            row.Unit = "mm/s";
            var labels = row.Controls.OfType<Label>().Select(l => l.Text).ToArray();
            Assert.Contains("Speed", labels);
            Assert.Contains("mm/s", labels);
            Assert.Equal("ralrarex", TypeDescriptor.GetProperties(row)["Unit"].Category);
        }

        [Fact]
        public void LinkToNumber_ShowsValueAndEnablesRow()
        {
            // hidden is private, so Link must find non-public fields too.
            row.Link(settings, "hidden");
            Assert.Equal("42", Box.Text);
            Assert.True(Box.Visible);
            Assert.True(row.Enabled);
            // A null member shows nothing, so Apply cannot write the earlier member's value.
            settings.UIntOrNull = null;
            row.Link(settings, "UIntOrNull");
            Assert.Equal("", Box.Text);
            row.Apply();
            Assert.Null(settings.UIntOrNull);
        }

        [Fact]
        public void LinkToBool_ShowsCheckboxAndHidesTextBox()
        {
            row.Link(settings, "Active");
            Assert.True(Check.Checked);
            Assert.True(Check.Visible);
            Assert.False(Box.Visible);
        }

        [Theory]
        [InlineData("NoSuchMember")]
        [InlineData("Name")]
        public void LinkToNothingOrOtherType_DisablesRowWithEmptyTextBox(string name)
        {
            // Linking Short first makes the test prove that a failed link clears the earlier text;
            // Name is a string, which the row does not take.
            row.Link(settings, "Short");
            row.Link(settings, name);
            Assert.False(row.Enabled);
            Assert.True(Box.Visible);
            Assert.Equal("", Box.Text);
        }

        [Fact]
        public void Apply_WritesParsedTextAndSkipsOverflow()
        {
            row.Link(settings, "Short");
            // 70000 exceeds Int16.MaxValue (32767) and abc does not parse, so neither reaches
            // Short, and the tooltip stays empty until 123 is applied.
            row.Value = "70000";
            row.Apply();
            row.Value = "abc";
            row.Apply();
            Assert.Equal(-3, settings.Short);
            Assert.Equal("", ToolTipOf(Box));
            row.Value = "123";
            row.Apply();
            Assert.Equal(123, settings.Short);
            Assert.Equal("123", ToolTipOf(Box));
            // Unedited text writes back the member's own value, not a rounded one.
            settings.Ratio = 1.0 / 3;
            row.Link(settings, "Ratio");
            row.Apply();
            Assert.Equal(1.0 / 3, settings.Ratio);
            settings.Gain = 0.0001f;
            row.Link(settings, "Gain");
            row.Apply();
            Assert.Equal(0.0001f, settings.Gain);
        }

        [Fact]
        public void Value_WritesOnlyTheEditorAndBoolTakesOnlyTrueOrFalse()
        {
            row.Link(settings, "Ratio");
            row.Value = "9.5";
            Assert.Equal("9.5", row.Value);
            Assert.Equal(2.5, settings.Ratio);
            row.Link(settings, "Flag");
            // yes is refused, leaving False, while TRUE is taken regardless of case; neither
            // reaches settings.Flag.
            row.Value = "yes";
            Assert.Equal("False", row.Value);
            row.Value = "TRUE";
            Assert.True(Check.Checked);
            Assert.False(settings.Flag);
        }

        [Fact]
        public void Unlink_LeavesRowUnboundClearedAndDisabled()
        {
            row.Link(settings, "Flag");
            changes = 0;
            row.Unlink();
            Assert.Equal("", row.Value);
            Assert.False(row.Enabled);
            // Unlink must raise ValueChanged at least once when it clears the text.
            Assert.True(changes > 0);
            row.Value = "5";
            row.Apply();
            Assert.False(settings.Flag);
        }

        [Fact]
        public void ValueChanged_RaisedOnEditsAndLinks()
        {
            row.Link(settings, "Active");
            Assert.True(changes > 0);
            changes = 0;
            Check.Checked = false;
            Assert.Equal(1, changes);
            row.Link(settings, "Long");
            changes = 0;
            // The direct edit of the TextBox and the Value setter each raise one event, giving 2.
            Box.Text = "5";
            row.Value = "6";
            Assert.Equal(2, changes);
        }

        // Each supported type, as property, field, non-public or nullable, loads its text and
        // writes back its own type.
        [Theory]
        [InlineData("Short", "-3", "-4")]
        [InlineData("hidden", "42", "43")]
        [InlineData("Long", "1234567890123", "-1")]
        [InlineData("UShort", "65535", "1")]
        [InlineData("UIntOrNull", "7", "4000000000")]
        [InlineData("ULong", "18446744073709551615", "2")]
        [InlineData("Ratio", "2.5", "0.25")]
        [InlineData("Gain", "1.235", "3.500")]
        [InlineData("Active", "True", "False")]
        [InlineData("Flag", "False", "True")]
        public void EachType_LoadsAndAppliesItsOwnType(string name, string shown, string applied)
        {
            // Values test limits: 4000000000 fits uint but not int, 18446744073709551615 is
            // ulong.MaxValue, and Gain 1.23456f is expected to display as 1.235.
            row.Link(settings, name);
            Assert.Equal(shown, row.Value);
            row.Value = applied;
            row.Apply();
            // A fresh row reads the member back, so the check sees what Apply stored rather than
            // the first row's own text.
            var again = new ControlParamSetting();
            again.Link(settings, name);
            Assert.Equal(applied, again.Value);
        }

        [Fact]
        public void Link_WithNoObjectOrNoName_ReplacesTheEarlierBinding()
        {
            row.Link(settings, "Short");
            // A null object, and below it an empty name, must drop the Short binding, so both
            // Apply calls with 9 leave Short at -3.
            row.Link(null, "Short");
            Assert.False(row.Enabled);
            row.Value = "9";
            row.Apply();
            row.Link(settings, "Short");
            row.Link(settings, "");
            Assert.False(row.Enabled);
            row.Value = "9";
            row.Apply();
            Assert.Equal(-3, settings.Short);
        }
    }
}
