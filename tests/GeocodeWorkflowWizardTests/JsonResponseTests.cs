// Tests of the wizard's JSON data classes: the portal's analyze reply as the view model reads it, the publish
// parameters written and read back, and the field names made safe for a layer.
namespace GeocodeWorkflowWizardTests
{
    using ESRI.ArcGIS.Mapping.PlaceNameLookup;
    using ESRI.ArcGIS.Mapping.SharePoint.Client.GeocodeWorkflowWizard;
    using Xunit;

    /// <summary>
    /// No farm collection: these tests only parse and write JSON.
    /// </summary>
    public class JsonResponseTests
    {
        [Fact]
        public void AnalyzeReplyGivesTheSingleAddressColumnAndTheCountry()
        {
            // A csv analyze reply whose one address column, Location, appears both in
            // addressFields and in standardizedFieldNames.
            var reply = AnalyzeResponse.FromJson(
                "{\"fileType\":\"csv\",\"publishParameters\":{\"type\":\"csv\",\"locationType\":\"mixOfDataTypes\"," +
                "\"addressFields\":{\"Address\":\"Location\"},\"standardizedFieldNames\":{\"Location\":\"Address\"}," +
                "\"sourceCountry\":\"FR\",\"columnNames\":[\"Title\",\"Location\"]}," +
                "\"records\":[{\"attributes\":{\"Location\":\"1 rue de Rivoli\"}}]}");

            Assert.Null(reply.Error);
            // The JSON text mixOfDataTypes maps to the enum member MixOfDataTypes.
            Assert.Equal(LocationType.MixOfDataTypes, reply.Parameters.LocationType);
            Assert.Equal("Location", reply.Parameters.AddressFields["Address"]);
            Assert.Equal("Address", reply.Parameters.StandardizedFieldNames["Location"]);
            Assert.Equal("FR", reply.Parameters.SourceCountry);
            Assert.Equal(new[] { "Title", "Location" }, reply.Parameters.ColumnNames);
            Assert.Equal("1 rue de Rivoli", reply.Records[0].Attributes["Location"]);
        }

        [Fact]
        public void AnalyzeErrorReplyCarriesCodeAndDetails()
        {
            // An error-only reply: code 498, an empty message, and its text under the capitalized
            // key Details.
            var reply = AnalyzeResponse.FromJson("{\"error\":{\"code\":498,\"message\":\"\",\"Details\":\"Invalid token.\"}}");

            // Without publishParameters in the reply, Parameters stays null.
            Assert.Null(reply.Parameters);
            Assert.Equal(498, reply.Error.Code);
            // An empty message stays an empty string rather than null.
            Assert.Equal("", reply.Error.Message);
            Assert.Equal("Invalid token.", reply.Error.Details);
        }

        [Fact]
        public void PublishParametersLeaveOutDefaultsAndReadBack()
        {
            var parameters = new PublishParameters
            {
                Type = PublishFileType.Shapefile,
                Name = "Stores",
                LocationType = LocationType.Address,
                NumberOfDigitsAfterDecimal = 0,
            };

            string json = parameters.ToJson();
            Assert.Contains("\"type\":\"shapefile\"", json);
            Assert.Contains("\"locationType\":\"address\"", json);
            // An explicit 0 is still written, while maxRecordCount, generalize and
            // geocodeServiceUrl, never set, are left out.
            Assert.Contains("\"numberOfDigitsAfterDecimal\":0", json);
            Assert.DoesNotContain("maxRecordCount", json);
            Assert.DoesNotContain("generalize", json);
            Assert.DoesNotContain("geocodeServiceUrl", json);

            // Reading the written JSON back gives the same type, name, location type and digit
            // count.
            PublishParameters read = PublishParameters.FromJson(json);
            Assert.Equal(PublishFileType.Shapefile, read.Type);
            Assert.Equal("Stores", read.Name);
            Assert.Equal(LocationType.Address, read.LocationType);
            Assert.Equal(0, read.NumberOfDigitsAfterDecimal);
        }

        [Fact]
        public void FieldNamesAreMadeSafeAndCut()
        {
            // The leading and inner spaces each become an underscore and the trailing # is
            // dropped.
            Assert.Equal("_Zip_Code", PublishField.GetSafeFieldName(" Zip Code#"));
            Assert.Equal(string.Empty, PublishField.GetSafeFieldName(null));
            // A 133-character name comes back 127 characters long.
            Assert.Equal(127, PublishField.GetSafeFieldName(new string('a', 130) + "!!!").Length);
        }
    }
}
