using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PelnoMex.Common;
using PelnoMex.Common.ExtensionMethods;
using PelnoMex.Common.Helpers;
using Xunit;

namespace PelnoMex.Tests {
    public class CommonTests {
        [Fact]
        public void HashHelperKeysStringsAndObjectLists() {
            var hashHelper = new HashHelper();
            // HashString gives MD5 as lower-case hex, 32 characters.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", hashHelper.HashString("abc"));

            var key = hashHelper.HashString(new object[] { "partner", 42, null });
            Assert.Equal(32, key.Length);
            Assert.Equal(key, hashHelper.HashString(new object[] { "partner", 42, null }));
            // Order matters, so the same items in another order give another key.
            Assert.NotEqual(key, hashHelper.HashString(new object[] { 42, "partner", null }));
            // A null item hashes the same as the text "null", so lists differing only by that
            // collide.
            Assert.Equal(key, hashHelper.HashString(new object[] { "partner", 42, "null" }));
        }

        [Fact]
        public void StringExtensionsTakeTheFirstListItem() {
            Assert.Equal("alpha", " alpha , beta".GetFirstStringInList());
            // Without a comma the string comes back untrimmed; only a listed first item is
            // trimmed.
            Assert.Equal(" alone ", " alone ".GetFirstStringInList());
            // Null gives "" rather than throwing.
            Assert.Equal("", ((string)null).GetFirstStringInList());
            Assert.True("x".IsNotNullOrEmpty());
            Assert.False("".IsNotNullOrEmpty());
        }

        [Fact]
        public void PortalContractsUseTheirJsonNames() {
            var link = JObject.Parse(JsonConvert.SerializeObject(new DesktopAppLink { URL = "https://portal", IsTrayLink = true, Type = MenuItemExecType.PowerShell }));
            Assert.Equal("https://portal", (string)link["url"]);
            Assert.True((bool)link["isTrayLink"]);
            // The enum is written as its number: PowerShell is 2.
            Assert.Equal(2, (int)link["type"]);

            var response = JsonConvert.DeserializeObject<PartnerDatabaseResponseDto>("{\"pod\":\"eu1\",\"checkinUrl\":\"https://agent\",\"isError\":true}");
            // The JSON name checkinUrl maps to AgentURL, so the two names differ on purpose of the
            // contract.
            Assert.Equal("https://agent", response.AgentURL);
            Assert.Equal("eu1", response.Pod);
            Assert.True(response.IsError);

            var message = JsonConvert.DeserializeObject<PartnerBroadcastMessageDto>(JsonConvert.SerializeObject(new PartnerBroadcastMessageDto { Subject = "Patch", Priority = (int)PartnerBroadcastPriority.Emergency }));
            Assert.Equal("Patch", message.Subject);
            // Emergency survives the round trip as 30.
            Assert.Equal(30, message.Priority);
            Assert.Equal("https://p", (string)JObject.Parse(JsonConvert.SerializeObject(new PartnerDatabaseRequestDto { Url = "https://p" }))["url"]);
            // total is lower case in both the property and the JSON.
            Assert.Equal(7, (int)JObject.Parse(JsonConvert.SerializeObject(new DataApiReturnResult { total = 7 }))["total"]);

            var endpoint = JObject.Parse(JsonConvert.SerializeObject(new EndpointInfoDto { ExternalIP = "203.0.113.9", UserInfoItems = new List<EndpointUserInfoDto> { new EndpointUserInfoDto { SAMName = "carol" } } }));
            Assert.Equal("203.0.113.9", (string)endpoint["externalIP"]);
            Assert.Equal("carol", (string)endpoint["userInfoItems"][0]["samName"]);
        }
    }
}
