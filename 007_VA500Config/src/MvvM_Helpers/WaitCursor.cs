using System;
using System.Windows.Input;

namespace MvvM_Helpers
{
  /// <summary>
  /// Shows the wait cursor over the whole application until disposed.
  /// </summary>
  public class WaitCursor : IDisposable
  {
    private Cursor _PreviousCursor;

    public WaitCursor()
    {
      _PreviousCursor = Mouse.OverrideCursor;
      Mouse.OverrideCursor = Cursors.Wait;
    }

    public void Dispose()
    {
      Mouse.OverrideCursor = _PreviousCursor;
    }
  }
}
