namespace Evritra.Voice.Common.LUDP
{
    /// <summary>
    /// Records user actions. Each action is written to the log.
    /// </summary>
    public class LudpWapper
    {
        private static readonly LudpWapper _instance = new LudpWapper();

        public static LudpWapper Instance
        {
            get { return _instance; }
        }

        private LudpWapper()
        {
        }

        public void TrackUserAction(string category, string action, string label, string value)
        {
            Logger.Instance.Info("LudpWapper", "TrackUserAction", "category={0}, action={1}, label={2}, value={3}", category, action, label, value);
        }
    }
}
