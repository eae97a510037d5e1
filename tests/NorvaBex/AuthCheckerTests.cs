using NorvaBex;
using Xunit;

namespace NorvaBexTests
{
    public class AuthCheckerTests
    {
        // The licence servers do not answer here and no strategy record is stored, so the
        // check refuses: a failure code holds no digit 1.
        [Fact]
        public void Process_NoValidRecord_ServerNotAnswering_ReturnsFailureCode()
        {
            var checker = new AuthChecker();

            int code = checker.Process("Obbera", "NoSuchStrategy");

            Assert.DoesNotContain('1', code.ToString());
        }
    }
}
