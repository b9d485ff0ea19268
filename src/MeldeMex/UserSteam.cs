/*
 * A user whose name is fixed at construction, while the registered folders are passed on to the
 * base user.
 */
namespace MeldeMex
{
    public class UserSteam : UserGeneric
    {
        public UserSteam(string name, string[] registeredFolders)
            : base(registeredFolders)
        {
            mName = name;
        }

        public override string getName()
        {
            return mName;
        }

        private string mName;
    }
}
