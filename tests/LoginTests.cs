/*
 * Checks ProgramLogin through the component: a named user gives 1, the sent array and an empty
 * error, and an empty user gives 0 and the server's text.
 */
using Xunit;

namespace KBpRecEvBD.Tests
{
    public class LoginTests : ServerTest
    {
        [Fact]
        public void GoodLoginReturnsOneWithTheDataAndEmptyUserReturnsTheServerText()
        {
            Assert.Equal(1, Login("ana", out object dataOut, out string error));
            Assert.Equal(new object[] { "ana", "clave" }, (object[])dataOut);
            Assert.Equal(string.Empty, error);

            Assert.Equal(0, Login("", out dataOut, out error));
            Assert.Equal("Usuario vacío", error);
        }
    }
}
