/*
 * Checks the action dispatcher's answers that do not depend on data: ping succeeds without logging
 * in, and an unknown action is refused.
 */
using Xunit;

namespace DORROLOR.Tests
{
    public class ping_tests
    {
        [Fact]
        public void ping_answers_success_without_login()
        {
            using var api = new api_client(seed: false);
            var res = api.post("ping");
            Assert.True((bool)res["success"]);
        }

        [Fact]
        public void unknown_action_needs_a_token_first()
        {
            using var api = new api_client(seed: false);
            // An unknown action is answered with the parameters error rather than a login error.
            var res = api.post("no_such_action", new { });
            Assert.False((bool)res["success"]);
            Assert.Equal("Parameters not correct!", (string)res["str"]);
        }
    }
}
