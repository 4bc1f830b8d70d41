// Part of the web reference: the proxy class Challenger.Droid.ChgService.ChgService that ServiceCall.cs
// creates, in the usual generated SOAP 1.1 document/literal style, with only the members ServiceCall
// calls. Its Url points at this machine: the environment variable CHG_SERVICE_URL, else the app
// setting "ChgServiceUrl" of the exe's .config, else http://127.0.0.1:8080/ChgService.asmx.
#pragma warning disable 1591

namespace Challenger.Droid.ChgService {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ChgServiceSoap", Namespace="http://tempuri.org/")]
    public partial class ChgService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback SendChallengePushOperationCompleted;
        
        public ChgService() {
            string urlSetting = System.Environment.GetEnvironmentVariable("CHG_SERVICE_URL");
            if (string.IsNullOrEmpty(urlSetting)) {
                urlSetting = System.Configuration.ConfigurationManager.AppSettings["ChgServiceUrl"];
            }
            if ((urlSetting != null)) {
                this.Url = urlSetting;
            }
            else {
                this.Url = "http://127.0.0.1:8080/ChgService.asmx";
            }
        }
        
        public event SendChallengePushCompletedEventHandler SendChallengePushCompleted;
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/LoginForMobile", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public UserInfo LoginForMobile(string username, string password, bool socialLogin) {
            object[] results = this.Invoke("LoginForMobile", new object[] {
                        username,
                        password,
                        socialLogin});
            return ((UserInfo)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/MailExists", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool MailExists(string email) {
            object[] results = this.Invoke("MailExists", new object[] {
                        email});
            return ((bool)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/NickExists", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool NickExists(string nickname) {
            object[] results = this.Invoke("NickExists", new object[] {
                        nickname});
            return ((bool)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/UserNameExists", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool UserNameExists(string username) {
            object[] results = this.Invoke("UserNameExists", new object[] {
                        username});
            return ((bool)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SaveUser", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int SaveUser(UserInfo userInfo, string osType) {
            object[] results = this.Invoke("SaveUser", new object[] {
                        userInfo,
                        osType});
            return ((int)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/UploadPurchases", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool UploadPurchases(UserInfo userInfo, string osType) {
            object[] results = this.Invoke("UploadPurchases", new object[] {
                        userInfo,
                        osType});
            return ((bool)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SaveCompletedTrainingsCounter", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void SaveCompletedTrainingsCounter(UserInfo userInfo) {
            this.Invoke("SaveCompletedTrainingsCounter", new object[] {
                        userInfo});
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/PasswordRecovery", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string PasswordRecovery(string email) {
            object[] results = this.Invoke("PasswordRecovery", new object[] {
                        email});
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IsFacebookUser", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool IsFacebookUser(string email) {
            object[] results = this.Invoke("IsFacebookUser", new object[] {
                        email});
            return ((bool)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetUsers", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] GetUsers(int userId) {
            object[] results = this.Invoke("GetUsers", new object[] {
                        userId});
            return ((string[])(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetTrainings", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public TrainingChoise[] GetTrainings(int userId, string distance, bool myTraining) {
            object[] results = this.Invoke("GetTrainings", new object[] {
                        userId,
                        distance,
                        myTraining});
            return ((TrainingChoise[])(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetTrainingsV2", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public TrainingChoise[] GetTrainingsV2(int loggedUserID, string activityType, string opponentType, string diffAlt, string opponent, double distance, double pace, double duration) {
            object[] results = this.Invoke("GetTrainingsV2", new object[] {
                        loggedUserID,
                        activityType,
                        opponentType,
                        diffAlt,
                        opponent,
                        distance,
                        pace,
                        duration});
            return ((TrainingChoise[])(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetLastTraining", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public TrainingChoise GetLastTraining(int loggedUserID) {
            object[] results = this.Invoke("GetLastTraining", new object[] {
                        loggedUserID});
            return ((TrainingChoise)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetTrainingRun", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public TrainingRunWS GetTrainingRun(string runId) {
            object[] results = this.Invoke("GetTrainingRun", new object[] {
                        runId});
            return ((TrainingRunWS)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetTrainingRunByFileName", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public TrainingRunWS GetTrainingRunByFileName(string fileName) {
            object[] results = this.Invoke("GetTrainingRunByFileName", new object[] {
                        fileName});
            return ((TrainingRunWS)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetTrainingPoints", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public TrainingPointWS[] GetTrainingPoints(string runId) {
            object[] results = this.Invoke("GetTrainingPoints", new object[] {
                        runId});
            return ((TrainingPointWS[])(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetTrainingStat", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public TrainingStatWS GetTrainingStat(string runId) {
            object[] results = this.Invoke("GetTrainingStat", new object[] {
                        runId});
            return ((TrainingStatWS)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SaveTrainingV3", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int SaveTrainingV3(TrainingRunWS training, string osType, string chgVersion) {
            object[] results = this.Invoke("SaveTrainingV3", new object[] {
                        training,
                        osType,
                        chgVersion});
            return ((int)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SaveTrainingPoints", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void SaveTrainingPoints(int trainingOid, TrainingPointWS[] trainingPoints) {
            this.Invoke("SaveTrainingPoints", new object[] {
                        trainingOid,
                        trainingPoints});
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SaveTrainingPointsV2", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void SaveTrainingPointsV2(TrainingPointWS[] trainingPoints) {
            this.Invoke("SaveTrainingPointsV2", new object[] {
                        trainingPoints});
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SaveTrainingStats", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SaveTrainingStats(TrainingRunWS training, TrainingPointWS[] trainingPoints, int weight) {
            object[] results = this.Invoke("SaveTrainingStats", new object[] {
                        training,
                        trainingPoints,
                        weight});
            return ((bool)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SaveTrainingForOfflineMode", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int SaveTrainingForOfflineMode(TrainingRunWS training, TrainingPointWS[] trainingPoints, int weight) {
            object[] results = this.Invoke("SaveTrainingForOfflineMode", new object[] {
                        training,
                        trainingPoints,
                        weight});
            return ((int)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SaveTrainingWS", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void SaveTrainingWS(TrainingWS training) {
            this.Invoke("SaveTrainingWS", new object[] {
                        training});
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SaveLogs", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void SaveLogs(LogWS[] logs) {
            this.Invoke("SaveLogs", new object[] {
                        logs});
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SaveLoginLogs", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void SaveLoginLogs(LoginLogWS[] logs) {
            this.Invoke("SaveLoginLogs", new object[] {
                        logs});
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetDontShowChampionsTour19BannerFlag", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool GetDontShowChampionsTour19BannerFlag() {
            object[] results = this.Invoke("GetDontShowChampionsTour19BannerFlag", new object[0]);
            return ((bool)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/CountAllChampionsTourRegisteredUsers", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int CountAllChampionsTourRegisteredUsers() {
            object[] results = this.Invoke("CountAllChampionsTourRegisteredUsers", new object[0]);
            return ((int)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SendChallengePush", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void SendChallengePush(int userID, int trID, int winner) {
            this.Invoke("SendChallengePush", new object[] {
                        userID,
                        trID,
                        winner});
        }
        
        public void SendChallengePushAsync(int userID, int trID, int winner) {
            this.SendChallengePushAsync(userID, trID, winner, null);
        }
        
        public void SendChallengePushAsync(int userID, int trID, int winner, object userState) {
            if ((this.SendChallengePushOperationCompleted == null)) {
                this.SendChallengePushOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendChallengePushOperationCompleted);
            }
            this.InvokeAsync("SendChallengePush", new object[] {
                        userID,
                        trID,
                        winner}, this.SendChallengePushOperationCompleted, userState);
        }
        
        private void OnSendChallengePushOperationCompleted(object arg) {
            if ((this.SendChallengePushCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendChallengePushCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
    }
}

#pragma warning restore 1591
