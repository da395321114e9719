/*
 * Checks the question bank's entry screen. With no activation code, an entry click only reports
 * the empty-code error and the entry screen stays up. After activation, the study entry opens the
 * bank on its chapter page and hands the coordinator the code, the machine code and the server
 * address. Back then returns to the entry screen, from which the exam entry opens its own page.
 */
using Xunit;

namespace Tests.QuestionBank
{
    public class EntryTests : BankTest
    {
        [Fact]
        public void EntryBindsTheActiveCodeAndRefusesWithoutOne()
        {
            Build();
            Stubs.UI.Click(ExamEntryButton);
            Assert.Equal("CAAC激活码不能为空", Example.LastError);
            Assert.False(Root.activeSelf);
            Assert.True(Entry.activeSelf);

            Activate();
            Stubs.UI.Click(StudyEntry);
            Assert.Equal("", Example.LastError);
            Assert.True(Root.activeSelf);
            Assert.False(Entry.activeSelf);
            Assert.True(ChapterPage.activeSelf);
            Assert.False(ExamEntry.activeSelf);
            Assert.Equal("EVR-TEST-0001", Coordinator.ActiveCode);
            Assert.Equal(Machine, Coordinator.MachineCode);
            // The coordinator's server address is the backend URL with any trailing slash trimmed.
            Assert.Equal(Backend.Server.Url.TrimEnd('/'), Coordinator.ServerBaseUrl);

            Stubs.UI.Click(Back);
            Assert.False(Root.activeSelf);
            Assert.True(Entry.activeSelf);
            Stubs.UI.Click(ExamEntryButton);
            Assert.True(ExamEntry.activeSelf);
            Assert.False(ChapterPage.activeSelf);
            Assert.False(Practice.activeSelf);
            Stubs.Player.Step();
            NoExceptions();
        }
    }
}
