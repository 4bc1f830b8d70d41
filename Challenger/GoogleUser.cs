/*
 * Data shape for a Google user profile read with Newtonsoft.Json; each property is bound to a
 * snake_case JSON key by its JsonProperty attribute.
 */
using Newtonsoft.Json;

namespace Challenger
{
	[JsonObject]
	public class GoogleUser
	{
		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("email")]
		public string Email { get; set; }

		/// <summary>
		/// Maps the JSON boolean verified_email; if that key is absent it stays false.
		/// </summary>
		[JsonProperty("verified_email")]
		public bool VerifiedEmail { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("given_name")]
		public string GivenName { get; set; }

		[JsonProperty("family_name")]
		public string FamilyName { get; set; }

		[JsonProperty("link")]
		public string Link { get; set; }

		[JsonProperty("picture")]
		public string Picture { get; set; }

		[JsonProperty("gender")]
		public string Gender { get; set; }

		/// <summary>
		/// Birthday is kept as the raw string; no date parsing happens here.
		/// </summary>
		[JsonProperty("birthday")]
		public string Birthday { get; set; }
	}
}
