/*
 * Holds one user's profile as a row for the SQLite library, with a local auto-increment key kept
 * beside the server's id. The main constructor fills the record from an IUserInfo plus the
 * credentials supplied by the caller. It copies most values straight across and turns the string
 * fields for gender, license and dates into typed values. Dates that fail to parse keep their
 * defaults. Gender and license parsing instead throws when the string names no enum member.
 */
using System;
using Newtonsoft.Json;
using SQLite;

namespace Challenger
{
	public class User
	{
		/// <summary>
		/// Lets the SQLite library create instances when it reads rows; every property keeps its
		/// default value.
		/// </summary>
		public User ()
		{
		}

        /// <summary>
        /// usr and pwd come from the caller rather than from ui. RandomString, LastLogin,
        /// CurrentLogin and DisableAutomaticLogin are not set here and stay at their defaults.
        /// </summary>
        public User(IUserInfo ui, string usr, string pwd)
        {
            IdFromServer = ui.Oid;
            UserName = usr;
            Psw = pwd;
            FirstName = ui.FirstName;
            LastName = ui.LastName;
            // A null gender skips parsing and leaves Gender at its default value; any other string
            // must name a Gender member, or Enum.Parse throws and construction fails.
            if (ui.Gender != null) {
                Gender = (Gender)System.Enum.Parse(typeof(Gender), ui.Gender);
            }
            DateTime dob;
            // DateOfBirth is set only when the string splits on "/" into at least three non-empty
            // parts. For example, "1990-12-25" gives one part, so DateOfBirth stays
            // DateTime.MinValue. Parts beyond the third are ignored.
            if (!string.IsNullOrEmpty(ui.DateOfBirth)) {
                var parts = ui.DateOfBirth.Split(new[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length > 2) {
                    // The first two parts are swapped before parsing, so "25/12/1990" is tried as
                    // "12/25/1990" and read month first whatever the current culture.
                    if (DateTime.TryParse($"{parts[1]}/{parts[0]}/{parts[2]}", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dob)) {
                        DateOfBirth = dob;
                    } else if (DateTime.TryParse(ui.DateOfBirth, out dob)) {
                        DateOfBirth = dob;
                    }
                }
            }
            City = ui.City;
            Activity = ui.Activity;
            Email = ui.Email;
            Nickname = ui.Nickname;
            UserLevel = ui.Level;
            // There is no null check here: ui.License must name a License member, or Enum.Parse
            // throws and no User is built.
            UserLicense = (License)System.Enum.Parse(typeof(License), ui.License);
            // Users built from server data start without a forced online login.
            ForceLoginOnline = false;
            DateTime regDate;
            // The date is parsed with the current culture; on failure RegistrationDate stays
            // DateTime.MinValue.
            if (DateTime.TryParse(ui.RegistrationDate, out regDate)) {
                RegistrationDate = regDate;
            }
            CompletedTrainings = ui.CompletedTrainings;
            IsPC = ui.IsPC;
            LastRatingDate = ui.LastRatingDate;
            Purchases = ui.Purchases;
            ToSync = ui.ToSync;
            Info = ui.Info;
            Token = ui.Token;
            Weight = ui.Weight;
            RegisteredForChampionsTour19 = ui.RegisteredForChampionsTour19;
            NumberOfPeopleChampionsTour19 = ui.NumberOfPeopleChampionsTour19;
            ChampionsTermsAccepted = ui.ChampionsTermsAccepted;
            ChampionsTermsAcceptDate = ui.ChampionsTermsAcceptDate;
            ChampionsPrivacyTermsAcceptDate = ui.ChampionsPrivacyTermsAcceptDate;
            ChampionsPrivacyTermsAccepted = ui.ChampionsPrivacyTermsAccepted;
            BillingInfoStreet = ui.BillingInfoStreet;
            BillingInfoHouseNumber = ui.BillingInfoHouseNumber;
            BillingInfoCity = ui.BillingInfoCity;
            BillingInfoProvince = ui.BillingInfoProvince;
            BillingInfoCAP = ui.BillingInfoCAP;
            BillingInfoCodiceFiscale= ui.BillingInfoCodiceFiscale;
            BillingInfoInvoiceNumber = ui.BillingInfoInvoiceNumber;
            FederationCardNumber = ui.FederationCardNumber;
            MedicalCertificate = ui.MedicalCertificate;
            ChampionsTourDiscounted = ui.ChampionsTourDiscounted;
            RegisteredToChampionsBuffet = ui.RegisteredToChampionsBuffet;
            BikeWeight = ui.BikeWeight;
        }

        /// <summary>
        /// Local key that SQLite assigns on insert, separate from IdFromServer, which holds the
        /// server's Oid.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public long Id { get; set; }
		public long IdFromServer { get; set; }
		public string UserName { get; set; }
		public string Psw { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public Gender Gender { get; set; }
		public DateTime DateOfBirth { get; set; }
		public string City { get; set; }
		public string Activity { get; set; }
		public string Email { get; set; }
		public string Nickname { get; set; }
		public string RandomString { get; set; }
		public DateTime LastLogin { get; set; }
		public DateTime CurrentLogin { get; set; }
		public int UserLevel { get; set; }
		public License UserLicense { get; set; }
		public bool DisableAutomaticLogin { get; set; }
		public bool ForceLoginOnline { get; set; }
		public DateTime RegistrationDate { get; set; }
		public int CompletedTrainings { get; set; }
		public bool IsPC { get; set; }
        public DateTime LastRatingDate { get; set; }
		public string Purchases { get; set; }
        public bool ToSync { get; set; }
        public string Info { get; set; }
        public string Token { get; set; }
        public double Weight { get; set; }
        public bool RegisteredForChampionsTour19 { get; set; }
        public int NumberOfPeopleChampionsTour19 { get; set; }
        public bool ChampionsPrivacyTermsAccepted { get; set; }
        public DateTime ChampionsPrivacyTermsAcceptDate { get; set; }
        public bool ChampionsTermsAccepted { get; set; }
        public DateTime ChampionsTermsAcceptDate { get; set; }
        public string BillingInfoStreet { get; set; }
        public string BillingInfoHouseNumber { get; set; }
        public string BillingInfoCity { get; set; }
        public string BillingInfoProvince { get; set; }
        public string BillingInfoCAP { get; set; }
        public string BillingInfoCodiceFiscale { get; set; }
        public int BillingInfoInvoiceNumber { get; set; }
        public string FederationCardNumber { get; set; }
        public byte[] MedicalCertificate { get; set; }
        public bool ChampionsTourDiscounted { get; set; }
        public int RegisteredToChampionsBuffet { get; set; }
        public double BikeWeight { get; set; }
    }
}
