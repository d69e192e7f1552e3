namespace Dorririo.VelreNor.FrameWork.VB6
{
    /// <summary>
    /// Helpers for VB6 callers; clsKonvert is the converter stVB6 keeps.
    /// </summary>
    public class clsVB6
    {
        public class clsKonvert
        {
        }
    }
}
