/*
 * On a logout reply, shows UniversalScript.LinkForm. The stored session is not touched.
 */
using SimServerApp.Tools;

namespace SimServerApp.Operations
{
    [System.Serializable]
    public class LogOutResponse : GlobalNetWorkClass
    {
        public override void Execute()
        {
            UniversalScript.ShowForm(UniversalScript.LinkForm);            
        }
    }
}
