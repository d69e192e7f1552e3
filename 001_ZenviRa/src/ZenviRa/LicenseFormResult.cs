/*
 * Holds a license form's result as plain get/set properties: a program id string plus major and
 * minor numbers, which default to null and zero.
 */
namespace ZenviRa
{
    public class LicenseFormResult
    {
        private string _programId;
        private int _major;
        private int _minor;

        public LicenseFormResult() { }

        public string ProgramId
        {
            get { return _programId; }
            set { _programId = value; }
        }

        public int Major
        {
            get { return _major; }
            set { _major = value; }
        }

        public int Minor
        {
            get { return _minor; }
            set { _minor = value; }
        }
    }
}
