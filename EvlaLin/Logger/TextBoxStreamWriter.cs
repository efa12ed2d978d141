using System.Text;

namespace EvlaLin.Logger
{
    /// <summary>
    /// Console redirect: each line written to the console becomes a RedirectedFromConsol message
    /// of RapidMessenger.
    /// </summary>
    public class TextBoxStreamWriter : System.IO.TextWriter
    {
        private readonly StringBuilder _line = new StringBuilder();

        public override Encoding Encoding
        {
            get { return Encoding.UTF8; }
        }

        public override void Write(char aValue)
        {
            string message = null;
            lock (_line)
            {
                if (aValue == '\n')
                {
                    message = _line.ToString().TrimEnd('\r');
                    _line.Clear();
                }
                else
                {
                    _line.Append(aValue);
                }
            }
            if (message != null)
                RapidMessenger.Instance.RaiseMessage(RapidMessenger.EventTypes.RedirectedFromConsol, message);
        }
    }
}
