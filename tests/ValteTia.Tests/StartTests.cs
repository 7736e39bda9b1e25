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
    }
}
