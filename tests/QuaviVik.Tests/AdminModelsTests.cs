/*
 * Checks, through Newtonsoft.Json, how the admin models map to JSON and which names their setters
 * report: an employee record is read from and written back under its short JSON keys rather than
 * its property names, its nullables are tested with absent and explicit nulls, and two models are
 * tested for their change notifications.
 */
using System.Collections.Generic;
using Bravatec.Core.Models.Api.Admin;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace QuaviVik.Tests
{
    public class AdminModelsTests
    {
        [Fact]
        public void EmployeeDetailRoundTripsUnderTheKeysItsAttributesName()
        {
            var json = "{\"firstname\":\"Ann\",\"site\":\"Harbour Inn\",\"nINumber\":\"QQ123456C\",\"companyId\":12,\"startDate\":\"2024-03-01T00:00:00\",\"active\":1}";
            var employee = JsonConvert.DeserializeObject<EmployeeDetail>(json);

            Assert.Equal("Harbour Inn", employee.SiteName);
            Assert.Equal("QQ123456C", employee.NINumber);
            Assert.Equal(12, employee.CompanyId);

            // Writing back must use the same keys as reading: the site name goes out as "site", so
            // no "SiteName" key appears, and "active" keeps its number 1.
            var written = JObject.Parse(JsonConvert.SerializeObject(employee));
            Assert.Equal("Harbour Inn", (string)written["site"]);
            Assert.Equal("QQ123456C", (string)written["nINumber"]);
            Assert.Equal(1, (int)written["active"]);
            Assert.Null(written["SiteName"]);
        }

        [Fact]
        public void AbsentOrNullNullablesStayNull()
        {
            var employee = JsonConvert.DeserializeObject<EmployeeDetail>("{\"positionId\":null}");

            Assert.Null(employee.PositionId);
            Assert.Null(employee.LeaveDate);
            Assert.Null(employee.Active);
            // divisionId was never in the input yet is written as an explicit JSON null, so null
            // members are not left out when serializing.
            Assert.Equal(JTokenType.Null, JObject.Parse(JsonConvert.SerializeObject(employee))["divisionId"].Type);
        }

        [Fact]
        public void SettersNotifyUnderTheNameTheyGive()
        {
            var names = new List<string>();
            var sso = new SsoUrl();
            var allocation = new NewAllocation();
            sso.PropertyChanged += (s, e) => names.Add(e.PropertyName);
            allocation.PropertyChanged += (s, e) => names.Add(e.PropertyName);

            sso.URL = "https://training.example";
            allocation.ItemId = 4;

            Assert.Equal(new[] { "URL", "ItemId" }, names);
            Assert.Equal(4, allocation.ItemId);
        }
    }
}
