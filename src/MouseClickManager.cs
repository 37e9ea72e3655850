using System;
using System.Windows.Input;

namespace NetworkBrowserControl
{
    /// <summary>
    /// Turns two clicks on the same element within a given time into a DoubleClick event.
    /// </summary>
    public class MouseClickManager
    {
        public event MouseButtonEventHandler DoubleClick;

        readonly int m_DoubleClickTimeout;
        object m_LastSender;
        DateTime m_LastClickTime;

        public MouseClickManager(int doubleClickTimeout)
        {
            m_DoubleClickTimeout = doubleClickTimeout; // msecs
        }

        public void HandleClick(object sender, MouseButtonEventArgs e)
        {
            DateTime now = DateTime.Now;
            if (sender == m_LastSender && (now - m_LastClickTime).TotalMilliseconds <= m_DoubleClickTimeout)
            {
                // A third click starts a new pair rather than raising a second double click.
                m_LastSender = null;
                if (DoubleClick != null)
                    DoubleClick(sender, e);
                return;
            }
            m_LastSender = sender;
            m_LastClickTime = now;
        }
    }
}
