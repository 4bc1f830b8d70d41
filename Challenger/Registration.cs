/*
 * Holds one user's data behind IUserInfo as plain auto-properties: profile, account and sync
 * fields, plus Champions Tour 19 registration, terms acceptance and billing details. It has no
 * logic of its own, so every value keeps its type default until a caller assigns it.
 */
using System;

namespace Challenger
{
	public class Registration : IUserInfo
	{
		#region IUserInfo default properties

		public string Activity { get; set; }
		public string City { get; set; }
		public string Info { get; set; }
		public string DateOfBirth { get; set; }
		public string Email { get; set; }
		public string FirstName { get; set; }
		public string Gender { get; set; }
		public string LastName { get; set; }
		public int Level { get; set; }
		public string License { get; set; }
		public string Nickname { get; set; }
		public long Oid { get; set; }
		public string Password { get; set; }
		public string RegistrationDate { get; set; }
		public int CompletedTrainings { get; set; }
		public bool IsPC { get; set; }
		/// <summary>
		/// Until assigned, this stays at DateTime.MinValue, as do the two terms-acceptance dates
		/// below.
		/// </summary>
		public DateTime LastRatingDate { get; set; }
		public string Purchases { get; set; }
		public bool ToSync { get; set; }
		public string Token { get; set; }
		public double Weight { get; set; }

		public bool RegisteredForChampionsTour19 { get; set; }
		/// <summary>
		/// A count rather than a flag, separate from the boolean registration above.
		/// </summary>
		public int NumberOfPeopleChampionsTour19 { get; set; }

		#region Extra info for Granfondo19/CT19 Purchases

		public bool ChampionsTermsAccepted { get; set; }

		public DateTime ChampionsTermsAcceptDate { get; set; }

		public DateTime ChampionsPrivacyTermsAcceptDate { get; set; }

		public bool ChampionsPrivacyTermsAccepted { get; set; }

		public string BillingInfoStreet { get; set; }

		public string BillingInfoHouseNumber { get; set; }

		public string BillingInfoCity { get; set; }

		public string BillingInfoProvince { get; set; }

		public string BillingInfoCAP { get; set; }

		public string BillingInfoCodiceFiscale { get; set; }

		public int BillingInfoInvoiceNumber { get; set; }

		public string FederationCardNumber { get; set; }

		/// <summary>
		/// Stored as raw bytes and null until set.
		/// </summary>
		public byte[] MedicalCertificate { get; set; }

		public bool ChampionsTourDiscounted { get; set; }

		/// <summary>
		/// Declared as an int, not a bool, so it can hold values other than yes or no.
		/// </summary>
		public int RegisteredToChampionsBuffet { get; set; }
		#endregion Extra info for Granfondo19 Purchase

		public double BikeWeight { get; set; }

		#endregion

		public Registration()
		{
		}
	}
}
