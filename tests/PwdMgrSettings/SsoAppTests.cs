/*
 * Tests app sign-on settings in three areas. Inspection JSON is parsed into InepectData, converted
 * to AppSsoData and serialized back, and InnerUtil reads numbers and flags leniently.
 * SsoAppAdvancedViewModel validates and reorders steps, which are then normalized and turned into
 * core params for saving. NewStep builds each view-model step from a setting type, action, target
 * and interval.
 */
using PwdMgrCsCore.Data;
using PwdMgrSettings.Pages.SsoApp;
using PwdMgrSettings.Pages.SsoApp.WindowSearch;
using PwdMgrSettings.Utilities;
using Xunit;
using Step = PwdMgrSettings.Pages.SsoApp.SsoAppAdvancedParamViewModel;

namespace Security.Tests.PwdMgrSettings
{
    public class SsoAppTests
    {
        /// <summary>
        /// Every value is a string, ids and flags included; condition "2" and encrypted "true" must
        /// come back unchanged after the round trip.
        /// </summary>
        private const string InspectJson = @"{""sso"":{""id"":""7"",""enabled"":""true"",""name"":""Logon"",
            ""settings"":{""type"":""3"",""title"":""Windows Security"",""subtitle"":""server"",""proc_name"":""x.exe"",""condition"":""2""},
            ""params"":[{""id"":""1"",""target"":""0"",""value"":""alice"",""action"":""1"",""interval"":""0"",""permission"":""1"",""encrypted"":""false""},
                        {""id"":""2"",""target"":""1"",""value"":"""",""action"":""2"",""interval"":""x"",""permission"":""1"",""encrypted"":""true""}]}}";

        [Fact]
        public void InspectionJsonBecomesAnEntryWithItsSteps()
        {
            var sso = JsonHelper.Deserialize<InepectData>(InspectJson).Sso;
            Assert.Equal(7, sso.Id);
            Assert.True(sso.Enabled);
            // The second step's interval "x" is not a number and reads as 0 instead of failing the
            // parse.
            Assert.Equal(0, sso.Params[1].Interval);

            var data = sso.ParseToAppSsoData();
            Assert.Equal(AppSsoData.SETTING_TYPE.BUILT_IN_RULE, data.settings.type);
            Assert.Equal(AppSsoData.SETTIONG_CONDITION.PREFIX, data.settings.condition);
            // The first step is found as the user name by its value, and the second, with target
            // "1", as the password.
            Assert.Equal("alice", data.FindFirstParamUserName().value.GetText());
            Assert.Equal("1", data.FindFirstParamUserPassword().target);

            var back = JsonHelper.Serialize(AppSso.FromAppSsoData(data));
            Assert.Contains(@"""condition"":""2""", back);
            Assert.Contains(@"""encrypted"":""true""", back);
        }

        [Theory]
        [InlineData("12", 12, false)]
        [InlineData("True", 0, true)]
        [InlineData("1", 1, false)]
        [InlineData(null, 0, false)]
        [InlineData("1.5", 0, false)]
        public void NumbersAndFlagsAreReadLeniently(string text, int number, bool flag)
        {
            // ParseToInt takes only whole numbers and gives 0 for null, "True" and "1.5";
            // ParseToBool reads "True" as true but, per the "1" row, not "1".
            Assert.Equal(number, InnerUtil.ParseToInt(text));
            Assert.Equal(flag, InnerUtil.ParseToBool(text));
        }

        private static Step NewStep(AppSsoData.SETTING_TYPE type, Step.ACTION_TYPE action, string target = "", int interval = 0)
        {
            var step = new Step(type);
            step.ActionType.Value = action;
            step.Target.Value = target;
            step.Interval.Value = interval;
            return step;
        }

        [Theory]
        // Enum values travel as numbers (xunit cannot name these enums at discovery): type 0 is a
        // Windows application, 3 a built-in rule, 5 a Mac app; action 0 input .. 3 wait.
        [InlineData(0, 0, "1001", 0, true, false)]
        [InlineData(0, 1, " ", 0, false, true)]
        [InlineData(3, 2, "pwd", 0, false, true)]
        [InlineData(0, 3, "", 0, false, false)]
        [InlineData(5, 0, "", 0, false, false)]
        [InlineData(5, 2, "", 0, true, false)]
        public void StepRules(int settingType, int step, string target, int interval, bool valid, bool onlyTarget)
        {
            var type = (AppSsoData.SETTING_TYPE)settingType;
            var action = (Step.ACTION_TYPE)step;
            var model = new SsoAppAdvancedViewModel(type);
            // A wait step with interval 500 comes first, so a failed check points at the second
            // step; IsErrorOnlyTarget is true when the target is the only fault, as with a
            // one-space target on action 1 for type 0.
            model.AddParam(NewStep(type, Step.ACTION_TYPE.TYPE_WAIT, interval: 500));
            model.AddParam(NewStep(type, action, target, interval));

            Assert.Equal(valid, model.IsParamsValid(type));
            Assert.Equal(onlyTarget, model.IsErrorOnlyTarget);
        }

        [Fact]
        public void SavedStepsFollowTheViewsOrder()
        {
            var type = AppSsoData.SETTING_TYPE.WINDOW;
            var model = new SsoAppAdvancedViewModel(type);
            model.AddParam(NewStep(type, Step.ACTION_TYPE.TYPE_WAIT, " 1001 ", 300));
            model.AddParam(NewStep(type, Step.ACTION_TYPE.TYPE_PASSWORD, " 1002 "));

            // With two steps, index 2 is past the end and the move is refused; MoveParam(1, 0)
            // puts the password step first.
            Assert.False(model.MoveParam(1, 2));
            Assert.True(model.MoveParam(1, 0));
            var saved = new System.Collections.Generic.List<AppSsoData.Param>();
            foreach (var step in model.GetParams())
            {
                // Normalizing before conversion trims " 1002 " to "1002" and clears the wait
                // step's target " 1001 " to "", while its action 3 and interval 300 are kept.
                step.NormalizeParamForSave();
                saved.Add(step.ToCoreParam(type));
            }

            Assert.True(saved[0].IsParamUserPassword());
            Assert.Equal(("1002", 0), (saved[0].target, saved[0].interval));
            Assert.Equal((3, "", 300), (saved[1].action, saved[1].target, saved[1].interval));
        }
    }
}
