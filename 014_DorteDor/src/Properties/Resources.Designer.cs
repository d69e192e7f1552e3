namespace DorteDor.Properties {
    
    
    /// <summary>
    /// Ressourcen des Programms; das Icon ist als Datei (Icon.ico) eingebettet.
    /// </summary>
    internal class Resources {
        
        internal static System.Drawing.Icon Icon {
            get {
                using (System.IO.Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("DorteDor.Properties.Icon.ico")) {
                    return new System.Drawing.Icon(stream);
                }
            }
        }
    }
}
