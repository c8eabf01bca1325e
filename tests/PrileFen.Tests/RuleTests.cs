/*
 * Checks rules without launching: translated text per stored language, and the planned times and
 * area read from service JSON.
 */
using System.Globalization;
using Newtonsoft.Json;
using PrileFen.Helpers;
using PrileFen.Properties;
using PrileFen.VMs;
using Xunit;

namespace PrileFen.Tests
{
    /// <summary>
    /// Rules that need no running app.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void TranslateExtension_gives_the_text_of_the_stored_language()
        {
            TranslateExtension objTranslate = new TranslateExtension { Text = "Language" };

            Settings.Language = "de-DE";
            // ProvideValue reads Settings.Language on each call, so the same extension gives the
            // text of whichever language is stored now.
            Assert.Equal("Sprache", objTranslate.ProvideValue(null));

            Settings.Language = "en-US";
            Assert.Equal("Language", objTranslate.ProvideValue(null));
        }

        [Fact]
        public void Order_position_reads_the_planned_times_the_service_sends()
        {
            // The times arrive as text in yyyyMMdd HH:mm:ss under the Json-suffixed names;
            // PlannedFrom is the parsed value, while PlannedToJson keeps the text.
            GalrevikProdOrderPosVm objPos = JsonConvert.DeserializeObject<GalrevikProdOrderPosVm>(
                "{\"PosId\":5002,\"LengthMm\":2000,\"WidthMm\":150,\"GalrevikQty\":10,\"PlannedFromJson\":\"20240131 14:05:00\",\"PlannedToJson\":\"20240131 16:00:00\"}");

            Assert.Equal(new System.DateTime(2024, 1, 31, 14, 5, 0), objPos.PlannedFrom);
            Assert.Equal("20240131 16:00:00", objPos.PlannedToJson);
            // 3 matches length × width × quantity in square metres: 2 m × 0.15 m × 10.
            Assert.Equal(3m, objPos.Area);
            Assert.Throws<JsonSerializationException>(() => JsonConvert.DeserializeObject<GalrevikProdOrderPosVm>("{\"PlannedFromJson\":\"2024-01-31\"}"));
        }
    }
}
