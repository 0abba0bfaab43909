/*
 * Lists the kinds of redirection URL, numbered 1 through 11.
 */
namespace ZaldaRex.Properties {
    /// <summary>
    /// Set of possible redirection Url types.
    /// </summary>
    public enum RedirectUrlType {
        
        /// <summary>
        /// Numbering starts at 1, so a default value of 0 matches no member.
        /// </summary>
        MyTVGenie = 1,
        
        Home = 2,
        
        MyTVToGo = 3,
        
        MCEBackup = 4,
        
        FusionTunes = 5,
        
        LogMeIn = 6,
        
        OnDemand = 7,
        
        AMDLIVEApps = 8,
        
        ALESupport = 9,
        
        AboutOnDemand = 10,
        
        ALEAbout = 11,
    }
}
