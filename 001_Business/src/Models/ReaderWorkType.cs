/*
 * Door work type texts; EntryExit joins the Entry and Exit texts with a slash.
 */
namespace Business.Models
{
    public class ReaderWorkType  {
        public const string Exit = "Çıkış";
        public const string Entry = "Giriş";
        public const string EntryExit = "Giriş/Çıkış";

    };
}
