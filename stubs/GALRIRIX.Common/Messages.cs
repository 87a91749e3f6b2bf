// Stand-in for the maker's common library GALRIRIX.Common: IMessageBuilder and
// StringMessageBuilder, the messages a LongProcess reports with its progress.
namespace GALRIRIX.Common
{
    public interface IMessageBuilder
    {
        /// <summary>
        /// The text of the message.
        /// </summary>
        string BuildMessage();
    }

    /// <summary>
    /// A message that is a ready string.
    /// </summary>
    public class StringMessageBuilder : IMessageBuilder
    {
        private readonly string message;

        public StringMessageBuilder(string message)
        {
            this.message = message;
        }

        public string BuildMessage()
        {
            return message;
        }
    }
}
