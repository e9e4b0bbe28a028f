/*
 * Checks the engine's Web API login against the in-process server from EssHost. It covers the
 * right password, a wrong one, and the case where ApiUser is null and the credentials come from
 * the ESS/WebApiConnection row of subregistry. The last test changes that shared row, so it saves
 * the row first and restores it in a finally block.
 */
using EasyPayUtilLib;
using Xunit;

namespace EasyPayClientService.Tests
{
    public class ConnectApiTests
    {
        [Fact]
        public void RightCredentialsConnect()
        {
            Assert.Equal(McsSaExitCode.McsSaNoError, EssHost.Engine().EpeConnectApi());
        }

        [Fact]
        public void AWrongPasswordIsANamePasswordError()
        {
            // Only the password differs from the server's credentials, so the server should answer
            // with a name/password error and not a general one.
            var engine = new EpeStandalone(EssHost.Parameters(null, "wrong"));
            Assert.Equal(McsSaExitCode.McsSaWebAPINamePasswdError, engine.EpeConnectApi());
        }

        [Fact]
        public void WithoutTheApiSwitchesTheConnectionComesFromTheRegistry()
        {
            // Indexing [0] assumes the registry row exists; the test fails at once if it is
            // missing.
            var saved = TestDb.Rows("select regproperty1, regproperty2, regproperty3, regproperty4 from subregistry " +
                "where regid = 'ESS' and subregid = 'WebApiConnection'")[0];
            const string update = "update subregistry set regproperty1 = ?, regproperty2 = ?, regproperty3 = ?, " +
                "regproperty4 = ? where regid = 'ESS' and subregid = 'WebApiConnection'";
            try
            {
                TestDb.Execute(update, EssHost.User, EssHost.Password, EssHost.ApiKey, EssHost.Url);
                var parameters = EssHost.Parameters(null);
                // Clearing ApiUser is what makes the engine read the registry row instead of the
                // parameter values.
                parameters.ApiUser = null;
                Assert.Equal(McsSaExitCode.McsSaNoError, new EpeStandalone(parameters).EpeConnectApi());

                // The same parameters are reused, so the registry password is the only thing that
                // differs from the first check.
                TestDb.Execute(update, EssHost.User, "wrong", EssHost.ApiKey, EssHost.Url);
                Assert.Equal(McsSaExitCode.McsSaWebAPINamePasswdError, new EpeStandalone(parameters).EpeConnectApi());
            }
            finally
            {
                // saved is an object[] passed as the params array, so its four values bind to the
                // four ? markers in column order.
                TestDb.Execute(update, saved);
            }
        }
    }
}
