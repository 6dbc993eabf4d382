/*
 * Checks that a whitelisted request matches only the same HTTP method and the same path shape.
 */
using Xunit;

namespace GovernMetadata.Model.Tests
{
    public class WhitelistedRequestTests
    {
        [Fact]
        public void RequestMatchesTheWhitelistedMethodAndUrl()
        {
            var request = new GM_WhitelistedRequest { Method = "GET", Url = "/api/items/{id}" };

            // Placeholder names may differ: {id} and {itemId} are expected to match as one
            // segment.
            Assert.True(request.IsMatch("GET", "/api/items/{itemId}"));
            Assert.False(request.IsMatch("GET", "/api/admin/secret"));
            Assert.False(request.IsMatch("POST", "/api/items/{id}"));
            Assert.False(request.IsMatch("GET", "/api/items/{id}/delete"));
            // A dot in the whitelisted URL must match only a literal dot, so an 'X' in its place
            // fails.
            Assert.False(new GM_WhitelistedRequest { Method = "GET", Url = "/api/file.json" }.IsMatch("GET", "/api/fileXjson"));
        }
    }
}
