/*
 * Reader model names kept as string constants; nothing here checks or converts them. Every value
 * equals its constant's name except the last two, whose values differ from their names, so any
 * comparison with stored text has to use the values.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Business.Models
{
    public class ReaderModelType
    {
        public const string YotekTCPHexV3 = "YotekTCPHexV3";
        public const string YotekTCPHex = "YotekTCPHex";
        public const string YotekTCP = "YotekTCP";
        public const string yotekv2sorgusuz = "yotekv2sorgusuz";
        public const string QRReader = "QRReader";
        public const string Yotekv2sorgulu = "Yotekv2sorgulu";
        public const string Yotekv2sorguluBipsiz = "Yotekv2sorguluBipsiz";
        public const string YotekKioskQR = "YotekKioskQR";
        public const string acs_ekran = "acs_ekran";

        public const string ReaderUsb88 = "Firma1";
        public const string ReaderUsb88sorgulu = "Firma1Sorgulu";

    }
}
