using System;

namespace Challenger
{
	#region IUserInfo interface definition
	/// <summary>
	/// ExtraInfo interface for easier field management
	/// </summary>
	public interface IUserInfo
	{
		string Activity { get; set; }
		string City { get; set; }
		string Info { get; set; }
		string DateOfBirth { get; set; }
		string Email { get; set; }
		string FirstName { get; set; }
		string Gender { get; set; }
		string LastName { get; set; }
		int Level { get; set; }
		string License { get; set; }
		string Nickname { get; set; }
		long Oid { get; set; }
		string Password { get; set; }
		string RegistrationDate { get; set; }
		int CompletedTrainings { get; set; }
		bool IsPC { get; set; }
		DateTime LastRatingDate { get; set; }
		string Purchases { get; set; }
		bool ToSync { get; set; }
		string Token { get; set; }
		double Weight { get; set; }
		/// <summary>
		/// The count of people is kept separate from the flag, so a true flag with zero people is
		/// not ruled out here.
		/// </summary>
		bool RegisteredForChampionsTour19 { get; set; }
		int NumberOfPeopleChampionsTour19 { get; set; }

		#region Extra info for Granfondo19/CT19 Purchases

		bool ChampionsTermsAccepted { get; set; }
		/// <summary>
		/// Stays DateTime.MinValue until set, so the acceptance flag is the thing to test, not the
		/// date.
		/// </summary>
		DateTime ChampionsTermsAcceptDate { get; set; }
		DateTime ChampionsPrivacyTermsAcceptDate { get; set; }
		bool ChampionsPrivacyTermsAccepted { get; set; }

		string BillingInfoStreet { get; set; }
		string BillingInfoHouseNumber { get; set; }
		string BillingInfoCity { get; set; }
		string BillingInfoProvince { get; set; }
		/// <summary>
		/// All billing fields are free strings; no format is enforced on postal code or fiscal
		/// code.
		/// </summary>
		string BillingInfoCAP { get; set; }
		string BillingInfoCodiceFiscale { get; set; }
		int BillingInfoInvoiceNumber { get; set; }

		string FederationCardNumber { get; set; }
		/// <summary>
		/// Raw certificate bytes; the reference is stored as given, so changes made by the caller
		/// to the array are visible here.
		/// </summary>
		byte[] MedicalCertificate { get; set; }
		bool ChampionsTourDiscounted { get; set; }
		/// <summary>
		/// An int rather than a flag, so it can hold a count and not only yes or no.
		/// </summary>
		int RegisteredToChampionsBuffet { get; set; }
		#endregion Extra info for Granfondo19 Purchase

		double BikeWeight { get; set; }
		}
	#endregion

	/// <summary>
	/// Plain property bag implementing IUserInfo; every member is an auto-property with no
	/// validation, so defaults are null strings, zero numbers, false flags and DateTime.MinValue
	/// dates.
	/// </summary>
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
		public DateTime LastRatingDate { get; set; }
		public string Purchases { get; set; }
		public bool ToSync { get; set; }
		public string Token { get; set; }
		public double Weight { get; set; }

		public bool RegisteredForChampionsTour19 { get; set; }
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
		/// May be null when no certificate has been attached.
		/// </summary>
		public byte[] MedicalCertificate { get; set; }

		public bool ChampionsTourDiscounted { get; set; }

		public int RegisteredToChampionsBuffet { get; set; }
		#endregion Extra info for Granfondo19 Purchase

		/// <summary>
		/// Sits outside the purchase region but is still part of the IUserInfo contract.
		/// </summary>
		public double BikeWeight { get; set; }

		#endregion

		public Registration()
		{
		}
	}
}
