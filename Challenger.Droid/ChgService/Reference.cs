#pragma warning disable 1591

namespace Challenger.Droid.ChgService {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    
    
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class UserInfo {
        public string FirstName;
        
        public string LastName;
        
        public string Gender;
        
        public string DateOfBirth;
        
        public string Activity;
        
        public string Email;
        
        public string Password;
        
        public string Nickname;
        
        public string City;
        
        public int Level;
        
        public int Oid;
        
        public string License;
        
        public string IOSRegistrationDate;
        
        public int CompletedTrainings;
        
        public bool IsPC;
        
        public string Purchases;
        
        public string Info;
        
        public string Token;
        
        public double Weight;
        
        public bool RegisteredForChampionsTour19;
        
        public int NumberOfPeopleChampionsTour19;
        
        public bool ChampionsTermsAccepted;
        
        public System.DateTime ChampionsTermsAcceptDate;
        
        public bool ChampionsPrivacyTermsAccepted;
        
        public System.DateTime ChampionsPrivacyTermsAcceptDate;
        
        public string FederationCardNumber;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] MedicalCertificate;
        
        public string BillingInfoStreet;
        
        public string BillingInfoHouseNumber;
        
        public string BillingInfoCity;
        
        public string BillingInfoProvince;
        
        public string BillingInfoCAP;
        
        public string BillingInfoCodiceFiscale;
        
        public int BillingInfoInvoiceNumber;
        
        public System.DateTime BillingInfoInvoiceDate;
        
        public bool ChampionsTourDiscounted;
        
        public int RegisteredToChampionsBuffet;
        
        public double BikeWeight;
    }
    
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class TrainingRunWS {
        public string Id;
        
        public string User;
        
        public string Start;
        
        public string End;
        
        public string TrainingMode;
        
        public string TrainingType;
        
        public float Temp;
        
        public float Humidity;
        
        public float Wind;
        
        public string ChallengerWith;
        
        public string Title;
        
        public bool Share;
        
        public string ChallengerNickname;
        
        public int Duration;
        
        public float AvPace;
        
        public double TotalDiffAltitude;
        
        public double MaxDiffAltitude;
        
        public double MaxSlope;
        
        public bool CadenceSensor;
        
        public bool HeartSensor;
        
        public double UserWeight;
        
        public double BikeWeight;
        
        public string OriginFileName;
    }
    
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class TrainingPointWS {
        public string IdFromServer;
        
        public string TrainingRun;
        
        public string SavedOn;
        
        public double Longitude;
        
        public double Latitude;
        
        public double Altitude;
        
        public double RealAltitude;
        
        public float HeartRate;
        
        public float Speed;
        
        public double ProgressiveDistance;
        
        public int TrainingIdFromServer;
        
        public double DiffAltitudeFromPrevPoint;
        
        public double DiffAltitudeFromStart;
        
        public double Slope;
        
        public double RealSlope;
        
        public double Cadence;
        
        public double RealCadence;
        
        public double Power;
        
        public double GyroscopeX;
        
        public double GyroscopeY;
        
        public double GyroscopeZ;
        
        public int BatteryLevel;
    }
    
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class TrainingChoise {
        public long OidFromServer;
        
        public string Nickname;
        
        public float Distance;
        
        public float AvSpeed;
        
        public float TotalTime;
        
        public string TrainingType;
        
        public string TrainingMode;
        
        public System.DateTime TrainingDate;
        
        public float AvPace;
        
        public double TotalDiffAltitude;
        
        public double MaxDiffAltitude;
        
        public double MaxSlope;
        
        public bool Shared;
        
        public bool IsFake;
        
        public bool CadenceSensor;
        
        public bool HeartSensor;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class GetTrainingsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        
        internal GetTrainingsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public TrainingChoise[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((TrainingChoise[])(this.results[0]));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class GetTrainingsV2CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        
        internal GetTrainingsV2CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public TrainingChoise[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((TrainingChoise[])(this.results[0]));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class GetTrainingRunCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        
        internal GetTrainingRunCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public TrainingRunWS Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((TrainingRunWS)(this.results[0]));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class GetTrainingPointsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        
        internal GetTrainingPointsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public TrainingPointWS[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((TrainingPointWS[])(this.results[0]));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class GetTrainingStatCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        
        internal GetTrainingStatCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public TrainingStatWS Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((TrainingStatWS)(this.results[0]));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class GetLastTrainingCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        
        internal GetLastTrainingCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public TrainingChoise Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((TrainingChoise)(this.results[0]));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class GetTrainingRunByFileNameCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        
        internal GetTrainingRunByFileNameCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public TrainingRunWS Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((TrainingRunWS)(this.results[0]));
            }
        }
    }
}

#pragma warning restore 1591
