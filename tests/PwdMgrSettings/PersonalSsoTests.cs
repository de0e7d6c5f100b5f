using PwdMgrSettings.Pages.SsoWeb;
using Xunit;
using ACTION_TYPE = PwdMgrSettings.Pages.SsoWeb.SsoWebConstants.ACTION_TYPE;

namespace Security.Tests.PwdMgrSettings
{
    /// <summary>
    /// Personal web sign-on rows (the advanced view's parameters). The web list item itself holds
    /// BitmapImages and cannot load on Linux.
    /// </summary>
    public class PersonalSsoTests
    {
        private static SsoWebViewModel.Param Row(ACTION_TYPE type, string name, string value, string selector)
        {
            var row = new SsoWebViewModel.Param();
            row.action_type.Value = type;
            row.name.Value = name;
            row.value.Value = value;
            row.submit_selector.Value = selector;
            return row;
        }

        [Fact]
        public void AdvancedRow_ValidOnlyWithTypeNameValueAndSelector()
        {
            var added = new SsoWebViewModel.Param();
            Assert.False(added.IsValid());
            Assert.True(added.is_action_type_error.Value);
            Assert.True(added.is_name_error.Value);
            Assert.True(added.is_css_selector_error.Value);

            Assert.True(Row(ACTION_TYPE.Input, "user", "alice", "#user").IsValid());
            // A button has no value to fill in.
            Assert.True(Row(ACTION_TYPE.Button, "login", string.Empty, "#login").IsValid());
            var noValue = Row(ACTION_TYPE.Password, "pass", string.Empty, "#pass");
            Assert.False(noValue.IsValid());
            Assert.True(noValue.is_value_error.Value);
        }

        [Theory]
        [InlineData("input[name='user']", "user")]
        [InlineData("#login > input", "")]
        [InlineData("input[name='']", "")]
        [InlineData("div[id='a'] input[name='user']", "")]
        public void AdvancedRow_NameFromSelector(string selector, string expected)
        {
            var row = new SsoWebViewModel.Param();
            row.submit_selector_source.Add(new InspectData.Message.Selector { selector = selector });
            Assert.Equal(expected, row.GetNameFromSelector());
        }

        [Theory]
        [InlineData(ACTION_TYPE.Username, true, false, true)]
        [InlineData(ACTION_TYPE.Password, false, true, true)]
        [InlineData(ACTION_TYPE.Button, false, false, false)]
        public void AdvancedRow_SavedAsCoreParamAndReadBack(ACTION_TYPE type, bool userName, bool password, bool editable)
        {
            var row = Row(type, "p", "v", "#p");
            row.interval.Value = 300;

            // The entry's own rules take the saved step as the user name, the password or a button.
            var saved = row.ToCoreParam();
            Assert.Equal((userName, password, editable), (saved.IsParamUserName(), saved.IsParamUserPassword(), saved.IsEditable()));
            Assert.Equal(300, saved.interval);

            // Read back as the edit page does, then copied as the advanced window does.
            var read = SsoWebViewModel.Param.FromCoreParam(saved).Clone();
            Assert.Equal(type, read.action_type.Value);
            Assert.Equal("v", read.value.Value);
            Assert.Equal("#p", read.submit_selector.Value);
            Assert.True(read.IsValid());
        }
    }
}
