/*
 * Checks, through the shared forms thread in Ui, that the main window opens on its first verse
 * with no message boxes, and that messages reload after being freed.
 */
using Xunit;

namespace ValteTia.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainWindowShowsTheFirstVerseOfAV()
        {
            Assert.StartsWith("\uff571\uff57 In the beginning", Ui.StartText);
            Assert.Empty(Ui.StartMessages);
        }

        [Fact]
        public void TheMessagesCanBeFreedAndLoadedAgain()
        {
            // Both steps run on the forms thread, so a failure in either comes back as an
            // exception from Ui.Run.
            Ui.Run(() => { SysMessages.Dispose(); SysMessages.Initialize(DBConfiguration.HDPath); });
            Assert.Equal(FormMain.ProgramVersion, SysMessages.GetMessage(TMessageId.Control)[(int)TControlMessage.conVersion]);
        }
    }
}
