using System;
namespace ZalsaNix
{
    /// <summary>
    /// Fixed GUID keeps the enum's COM type identity stable across rebuilds.
    /// </summary>
    [System.Runtime.InteropServices.Guid("A9BA721B-FB20-49F3-9839-0B9AF2F8839F")]
    public enum enE1Formular
    {
        /// <summary>
        /// Values are persisted or passed as integers, so keep these numbers unchanged.
        /// </summary>
        Komplett = 0, //das 'alte' E1-Formular im Ganzen
        E1a = 1,      //Zeilen 1-55 - privates Formular
        E1b = 2,      //Zeilen 1-29
        E1c = 3,      //Zeilen 1-55 - betriebliches Formular
    }
}
