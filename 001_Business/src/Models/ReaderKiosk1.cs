/*
 * Reader settings for one client: model, id, COM port and baud rate, IP, port, timeout, password,
 * camera, panel and printer values, and flags. New instances are active, use the Entry work type,
 * a RoleTimeMs of 150 and the "Kart" reader type, with empty module and printer port text.
 */
namespace Business.Models
{
    public class ReaderKiosk1
    {
        public int Id { get; set; }
        public string? Description { get; set; }
        public int ClientId { get; set; }
        public string DoorWorkType { get; set; } = ReaderWorkType.Entry;
        public string? ReaderModel { get; set; }
        public string? ReaderId { get; set; }
        public string? ConnectionType { get; set; }
        public string? ComPort { get; set; }
        public int ComPortBaudrate { get; set; }
        public string ConnectionPassword { get; set; }
        public string ConnectionIp { get; set; }
        /// <summary>
        /// Port and timeout are nullable, so a missing value is kept apart from zero.
        /// </summary>
        public int? ConnectionIpPort { get; set; }
        public int? TimeOut { get; set; }
        public DateTime CreateDate { get; set; } = DateTime.Now;
        public DateTime? UpdateDate { get; set; }
        public bool IsActive { get; set; } = true;
        public int RoleTimeMs { get; set; } = 150;
        public bool DoorOpeningIsActive { get; set; }
        public bool IsSenkron { get; set; }
        public bool IsTakePhoto { get; set; }
        public string ReaderType { get; set; } = "Kart";
        public string CameraIp { get; set; }
        /// <summary>
        /// Stored as a byte, so panel ids range from 0 to 255.
        /// </summary>
        public byte PanelId { get; set; }
        public string ModuleName { get; set; } = "";
        public virtual bool IsConnected { get; set; }
        public bool DetaultWindowsPrinter { get; set; }

        public string PrinterComPort {  get; set; } = "";

        public Guid GuidId { get; set; }

        public override string? ToString()
        {
            // Joins the current time, Description, ComPort and ConnectionIp with spaces instead of
            // the dashes ReaderDevice uses; null parts print empty.
            return DateTime.Now + ": " + Description + " " + ComPort + " " + ConnectionIp;
        }
    }
}
