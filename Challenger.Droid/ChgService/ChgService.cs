namespace Challenger.Droid.ChgService {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.ComponentModel;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    public delegate void ClearDeadTokensCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    public delegate void CountAllChampionsTourRegisteredUsersCompletedEventHandler(object sender, CountAllChampionsTourRegisteredUsersCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    public delegate void GetChampionsTour19FlagCompletedEventHandler(object sender, GetChampionsTour19FlagCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    public delegate void GetDontShowChampionsTour19BannerFlagCompletedEventHandler(object sender, GetDontShowChampionsTour19BannerFlagCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    public delegate void GetLastTrainingCompletedEventHandler(object sender, GetLastTrainingCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    public delegate void GetTrainingPointsCompletedEventHandler(object sender, GetTrainingPointsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    public delegate void GetTrainingRunByFileNameCompletedEventHandler(object sender, GetTrainingRunByFileNameCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    public delegate void GetTrainingRunCompletedEventHandler(object sender, GetTrainingRunCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    public delegate void GetTrainingStatCompletedEventHandler(object sender, GetTrainingStatCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    public delegate void GetTrainingsCompletedEventHandler(object sender, GetTrainingsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    public delegate void GetTrainingsV2CompletedEventHandler(object sender, GetTrainingsV2CompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    public delegate void GetUsersCompletedEventHandler(object sender, GetUsersCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    public delegate void IsFacebookUserCompletedEventHandler(object sender, IsFacebookUserCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    public delegate void LoginCompletedEventHandler(object sender, LoginCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    public delegate void LoginForMobileCompletedEventHandler(object sender, LoginForMobileCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    public delegate void MailExistsCompletedEventHandler(object sender, MailExistsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    public delegate void NickExistsCompletedEventHandler(object sender, NickExistsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    public delegate void PasswordRecoveryCompletedEventHandler(object sender, PasswordRecoveryCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    public delegate void RefreshSchemaCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    public delegate void SaveCompletedTrainingsCounterCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    public delegate void SaveLogsCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    public delegate void SaveLoginLogsCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    public delegate void SaveTrainingCompletedEventHandler(object sender, SaveTrainingCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    public delegate void SaveTrainingForOfflineModeCompletedEventHandler(object sender, SaveTrainingForOfflineModeCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    public delegate void SaveTrainingPointsCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    public delegate void SaveTrainingPointsV2CompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    public delegate void SaveTrainingStatsCompletedEventHandler(object sender, SaveTrainingStatsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    public delegate void SaveTrainingV2CompletedEventHandler(object sender, SaveTrainingV2CompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    public delegate void SaveTrainingV3CompletedEventHandler(object sender, SaveTrainingV3CompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    public delegate void SaveTrainingWSCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    public delegate void SaveUserCompletedEventHandler(object sender, SaveUserCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    public delegate void SendChallengePushCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    public delegate void SendManualPushCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    public delegate void SendManualPushByContentCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    public delegate void SendManualPushByViewCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    public delegate void UploadPurchasesCompletedEventHandler(object sender, UploadPurchasesCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "8.1.0.2742")]
    public delegate void UserNameExistsCompletedEventHandler(object sender, UserNameExistsCompletedEventArgs e);
}
