using System;
using System.IO;
using Newtonsoft.Json.Linq;
using PwdMgrCsCore.Data;
using PwdMgrSettings.Data;
using PwdMgrSettings.Pages.SsoWeb;
using Xunit;
using ACTION_TYPE = PwdMgrSettings.Pages.SsoWeb.SsoWebConstants.ACTION_TYPE;

namespace Security.Tests.PwdMgrSettings
{
    /// <summary>
    /// Personal web sign-on rows (the advanced view's parameters) and the personal Windows
    /// account list. The web list item itself holds BitmapImages and cannot load on Linux.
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
        [InlineData(ACTION_TYPE.Username, WebSsoData.ACTION_TYPE.Input, WebSsoData.BUTTON_TYPE.CSSSelector, "username")]
        [InlineData(ACTION_TYPE.Password, WebSsoData.ACTION_TYPE.Input, WebSsoData.BUTTON_TYPE.CSSSelector, "password")]
        [InlineData(ACTION_TYPE.Button, WebSsoData.ACTION_TYPE.Button, WebSsoData.BUTTON_TYPE.Button, "")]
        public void AdvancedRow_SavedAsCoreParamAndReadBack(ACTION_TYPE type, WebSsoData.ACTION_TYPE action, WebSsoData.BUTTON_TYPE button, string valueType)
        {
            var row = Row(type, "p", "v", "#p");
            row.interval.Value = 300;

            var saved = row.ToCoreParam();
            Assert.Equal(action, saved.action_type);
            Assert.Equal(button, saved.button_type);
            Assert.Equal(valueType, saved.value_type);
            Assert.Equal(WebSsoData.PARAM_PERMISSION.ReadWrite, saved.permission);
            Assert.Equal(300, saved.interval);

            // Read back as the edit page does, then copied as the advanced window does.
            var read = SsoWebViewModel.Param.FromCoreParam(saved).Clone();
            Assert.Equal(type, read.action_type.Value);
            Assert.Equal("v", read.value.Value);
            Assert.Equal("#p", read.submit_selector.Value);
            Assert.True(read.IsValid());
        }

        [Theory]
        [InlineData("carol", "", true)]
        [InlineData("CAROL", "", true)]
        [InlineData("carol", "Carol", false)]
        [InlineData("carol", "dave", true)]
        [InlineData("erin", "", false)]
        [InlineData("", "", false)]
        public void DesktopAccount_DuplicateNameCheck(string username, string excludeName, bool found)
        {
            using var stub = new StubFolder();
            var settings = SettingsCtrl.GetInstance();
            settings.Clear();
            settings.EnableDesktopSso = true;
            var accounts = new JArray(new JObject { ["username"] = "Carol" }, new JObject { ["username"] = @".\dave" });
            // The import replaces the personal lists, then saves; on Linux the save stops at its
            // main-window status update (WPF), after the lists are in place.
            var personal = new JObject { ["os_sso_personal"] = new JObject { ["win"] = accounts } };
            Assert.Throws<FileNotFoundException>(() => settings.SavePersonalJsonData(personal.ToString()));

            Assert.Equal(found, settings.FindSsoDesktopPersonalData(username, excludeName));
            // A local account is written ".\name" and matches the machine's own name.
            Assert.True(settings.FindSsoDesktopPersonalData(Environment.MachineName + @"\dave", string.Empty));
        }
    }
}
