/*
 * Device settings tied to a client id: connection values, baud rate, timeouts, many flags,
 * RoleTimeMs, door time rows and creation and update stamps. BipActive defaults to true.
 */
namespace Business.Models
{
    public class ReaderDevice
    {
        public int Id { get; set; }
        public int ClientId { get; set; }
        public string? CihazTanimi { get; set; }
        public string? KapiCalismaSekli { get; set; }

        public string? CihazModel { get; set; }
        public string? CihazVersion { get; set; }
        public string? CihazId { get; set; }
        public string BaglantiSekli { get; set; }
        public string BaglantiPort { get; set; }
        public int Baudrate { get; set; }
        public string BaglantiIp { get; set; }
        public int BaglantiIpPort { get; set; }
        public int BaglantiTimeOut { get; set; }
        public bool Aktif { get; set; }
        public bool Silinmis { get; set; }
        public bool AnonsAktif { get; set; }
        public bool KapiAcmaAktif { get; set; }
        public int RoleTimeMs { get; set; }
        public bool ZamanKontrolAktif { get; set; }
        public int? TetikCihazId { get; set; }
        public string? GecisYetkiTuru { get; set; }
        public string? OkuyucuTipi { get; set; }
        public bool RoleVarMi { get; set; }
        public string? BaglantiSifresi { get; set; }

        /// <summary>
        /// Null until assigned; each ReaderDeviceDoorTime points back to its device through
        /// ReaderDeviceId.
        /// </summary>
        public List<ReaderDeviceDoorTime> ReaderDeviceDoorTimes { get; set; }

        public bool OkuyucuUzerindeRoleSuresiniBeklet { get; set; }
        public bool OpenDoorAsync { get; set; }
        /// <summary>
        /// Virtual, so a subclass or proxy can compute it instead of storing it.
        /// </summary>
        public virtual bool IsConnected { get; set; }
        public bool DetaultWindowsPrinter { get; set; }


        public DateTime KayitTarihi { get; set; } = DateTime.Now;
        /// <summary>
        /// This stamp and KayitTarihi both take the local time at construction, so a new object
        /// already has an update stamp.
        /// </summary>
        public DateTime? GuncellemeTarihi { get; set; } = DateTime.Now;
        public bool BipActive {  get; set; } = true;
        public Guid? GuidId { get; set; }

        public override string? ToString()
        {
            // Uses the time of the call, not any stored date, and null parts print empty, so
            // CihazTanimi "D1", BaglantiPort "COM3" and a null BaglantiIp give the current time
            // followed by ": D1-COM3-".
            return  DateTime.Now + ": " +CihazTanimi + "-" + BaglantiPort + "-" + BaglantiIp;
        }
    }
}
