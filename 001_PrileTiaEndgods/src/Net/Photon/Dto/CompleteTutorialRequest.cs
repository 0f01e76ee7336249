/*
 * Request whose only data is an integer tutorial value, kept behind a plain get/set property.
 */
namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class CompleteTutorialRequest : BaseRequestMsg
    {
        private int _completedTutorial;
        public int CompletedTutorial
        {
            get { return _completedTutorial; } set { _completedTutorial = value; }
        }
    }
}
