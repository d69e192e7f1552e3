namespace DorteDor.SupportRequest.Anonymize
{
    /// <summary>
    /// Lohn+ Profi und Expert haben dieselben Tabellen wie Lohn+ Mini und Light.
    /// </summary>
    public class cAnonymize_LohnPlusProfiExpert : cAnonymize_LohnMiniLight
    {
    }
}
