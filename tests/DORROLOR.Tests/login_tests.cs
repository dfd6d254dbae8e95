/*
 * Covers login, its refusals and the token check of ping_index, all against the seeded user 5 with
 * username "ali" and password "secret".
 */
using Xunit;

namespace DORROLOR.Tests
{
    public class login_tests
    {
        [Fact]
        public void login_gives_the_user_with_company_warehouse_and_token()
        {
            using var api = new api_client();
            var res = api.post("login", new { username = "ali", pwd = "secret" });
            var user = api_client.data(res);
            Assert.Equal(5, (int)user["id"]);
            Assert.Equal("Ali Veli", (string)user["name"]);
            Assert.Equal("Test Gida A.S.", (string)user["company"]);
            Assert.Equal("Ana Depo", (string)user["depo"]);
            Assert.True((bool)user["depo_has_address"]);
            // The login answer's token must equal api_client.token, which business.stringify.token
            // derives from user 5 alone, so tests can build a valid token without logging in
            // first.
            Assert.Equal(api_client.token, (string)user["token"]);
        }

        [Fact]
        public void login_refuses_a_wrong_password_and_an_inactive_user()
        {
            // The user starts inactive, with DURUMU = 0, so even the right password is refused,
            // and with the same message that a wrong password gets below.
            using var api = new api_client(rows: "UPDATE LANRERO_KULLANICILAR SET DURUMU = 0 WHERE ID = 5;");
            Assert.Equal("Username or password is incorrect", (string)api.post("login", new { username = "ali", pwd = "secret" })["str"]);
            // api_client.run changes the shared database in the middle of the test, and the next
            // call to the same server already sees the reactivated user.
            api_client.run("UPDATE LANRERO_KULLANICILAR SET DURUMU = 1 WHERE ID = 5;");
            Assert.Equal("Username or password is incorrect", (string)api.post("login", new { username = "ali", pwd = "wrong" })["str"]);
        }
    
        [Fact]
        public void ping_index_checks_the_token()
        {
            using var api = new api_client();
            Assert.True((bool)api.call("ping_index")["success"]);
            // A token made for user 6 but sent with user_code 5 gives code "303". Leaving the
            // token out entirely gives a different message, "Parameters not correct!".
            var wrong = api.post("ping_index", new { user_code = 5, token = business.stringify.token(6) });
            Assert.Equal("Invalid token! Please login again.", (string)wrong["str"]);
            Assert.Equal("303", (string)wrong["code"]);
            Assert.Equal("Parameters not correct!", (string)api.post("ping_index", new { user_code = 5 })["str"]);
        }
    }
}
