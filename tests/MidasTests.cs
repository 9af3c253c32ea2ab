using System;
using Xunit;

namespace KBpRecEvBD.Tests
{
    public class MidasTests : ServerTest
    {
        public MidasTests()
        {
            Login("ana", out _, out _);
        }

        [Fact]
        public void AppliedRecordsAreReadBack()
        {
            Assert.Equal("Clientes", component.AS_GetProviderNames());

            object owner = "dueño";
            // The server returns null for an apply, which is expected here as DBNull.Value.
            // OwnerData comes back unchanged.
            Assert.Equal(DBNull.Value, component.AS_ApplyUpdates("Clientes", new object[] { "r1", "r2", "r3" }, 0, out int errors, ref owner));
            Assert.Equal(0, errors);
            Assert.Equal("dueño", owner);

            object parameters = DBNull.Value;
            // Count 2 takes the first two of the three applied records, and -1 takes them all.
            object records = component.AS_GetRecords("Clientes", 2, out int recsOut, 0, null, ref parameters, ref owner);
            Assert.Equal(new object[] { "r1", "r2" }, (object[])records);
            Assert.Equal(2, recsOut);
            // Params goes in as DBNull and is expected back as an empty string.
            Assert.Equal(string.Empty, parameters);
        }

        [Fact]
        public void ExecuteSetsTheParamsAndRequestsReturnTheServerAnswer()
        {
            object owner = null;
            object parameters = new object[] { "p1", 5 };
            component.AS_Execute("Clientes", "update", ref parameters, ref owner);
            Assert.Equal(new object[] { "p1", 5 }, (object[])component.AS_GetParams("Clientes", ref owner));

            // DBNull data is expected to reach the server as one empty string, which it echoes.
            Assert.Equal(new object[] { string.Empty }, (object[])component.AS_DataRequest("Clientes", DBNull.Value));
            Assert.Equal("fila", component.AS_RowRequest("Clientes", "fila", 1, ref owner));
        }
    }
}
