using System;

namespace Challenger.Droid
{
    /// <summary>
    /// The profile the web service returns at login, as the IUserInfo that ServiceCall.Login hands to
    /// the shared code. LastRatingDate and ToSync keep their defaults.
    /// </summary>
    public class UserInfo : IUserInfo
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Gender { get; set; }
        public string DateOfBirth { get; set; }
        public string Activity { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string Nickname { get; set; }
        public string City { get; set; }
        public int Level { get; set; }
        public long Oid { get; set; }
        public string License { get; set; }
        public string RegistrationDate { get; set; }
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
        public bool ChampionsTermsAccepted { get; set; }
        public DateTime ChampionsTermsAcceptDate { get; set; }
        public bool ChampionsPrivacyTermsAccepted { get; set; }
        public DateTime ChampionsPrivacyTermsAcceptDate { get; set; }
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

        public UserInfo(ChgService.UserInfo ui)
        {
            FirstName = ui.FirstName;
            LastName = ui.LastName;
            Gender = ui.Gender;
            DateOfBirth = ui.DateOfBirth;
            Activity = ui.Activity;
            Email = ui.Email;
            Password = ui.Password;
            Nickname = ui.Nickname;
            City = ui.City;
            Level = ui.Level;
            Oid = ui.Oid;
            License = ui.License;
            RegistrationDate = ui.IOSRegistrationDate;
            CompletedTrainings = ui.CompletedTrainings;
            IsPC = ui.IsPC;
            Purchases = ui.Purchases;
            Info = ui.Info;
            Token = ui.Token;
            Weight = ui.Weight;
            RegisteredForChampionsTour19 = ui.RegisteredForChampionsTour19;
            NumberOfPeopleChampionsTour19 = ui.NumberOfPeopleChampionsTour19;
            ChampionsTermsAccepted = ui.ChampionsTermsAccepted;
            ChampionsTermsAcceptDate = ui.ChampionsTermsAcceptDate;
            ChampionsPrivacyTermsAccepted = ui.ChampionsPrivacyTermsAccepted;
            ChampionsPrivacyTermsAcceptDate = ui.ChampionsPrivacyTermsAcceptDate;
            BillingInfoStreet = ui.BillingInfoStreet;
            BillingInfoHouseNumber = ui.BillingInfoHouseNumber;
            BillingInfoCity = ui.BillingInfoCity;
            BillingInfoProvince = ui.BillingInfoProvince;
            BillingInfoCAP = ui.BillingInfoCAP;
            BillingInfoCodiceFiscale = ui.BillingInfoCodiceFiscale;
            BillingInfoInvoiceNumber = ui.BillingInfoInvoiceNumber;
            FederationCardNumber = ui.FederationCardNumber;
            MedicalCertificate = ui.MedicalCertificate;
            ChampionsTourDiscounted = ui.ChampionsTourDiscounted;
            RegisteredToChampionsBuffet = ui.RegisteredToChampionsBuffet;
            BikeWeight = ui.BikeWeight;
        }
    }
}
