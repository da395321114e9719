/*
 * Checks that question-bank logging follows the controller's enableEvrenoBankLog setting,
 * including a change made at run time.
 */
using DroneUI.QuestionBank;
using UnityEngine.UI;
using Xunit;

namespace Tests.QuestionBank
{
    public class BankLogTests : BankTest
    {
        [Fact]
        public void BankLogFollowsTheControllersSetting()
        {
            Build(bankLog: false);
            Activate();
            Stubs.UI.Click(StudyEntry);
            Stubs.Player.Step();
            // Built with bankLog false, opening study turns the shared EvrenoBankLog switch off;
            // Dispose turns it back on.
            Assert.False(EvrenoBankLog.Enabled);
            Stubs.Log.Clear();
            Stubs.UI.Click(ChapterButtons.GetChild(1).GetComponent<Button>());
            Assert.Equal("1 / 6", Progress.text);
            Assert.DoesNotContain(Stubs.Log.All, e => e.message.StartsWith(EvrenoBankLog.Prefix));

            // Turning the flag on mid-session makes the next answer log a prefixed answer line.
            Bank.EnableEvrenoBankLog = true;
            Answer(true);
            Assert.Contains(Stubs.Log.All, e => e.message.StartsWith(EvrenoBankLog.Prefix + "[答题]"));
        }
    }
}
