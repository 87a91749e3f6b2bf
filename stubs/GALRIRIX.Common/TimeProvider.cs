// Stand-in for the maker's common library GALRIRIX.Common: ITimeProvider and SimpleTimeProvider,
// the clock the program reads the current time from.
using System;

namespace GALRIRIX.Common
{
    public interface ITimeProvider
    {
        DateTime Now { get; }
    }

    /// <summary>
    /// The system clock (local time).
    /// </summary>
    public class SimpleTimeProvider : ITimeProvider
    {
        public DateTime Now
        {
            get { return DateTime.Now; }
        }
    }
}
