using System;

namespace XAMLUtilities.GeneralHelpers
{
  /// <summary>
  /// Can be used with using to provide some disposable functionality
  /// </summary>
  public class Disposable : IDisposable
  {
    public Disposable(Action dispose)
    {
      // The property named Dispose hides the interface method. The explicit implementation below
      // is what a using block calls.
      this.Dispose = dispose;
    }
    public Action Dispose { get; set; }
    void IDisposable.Dispose()
    {
      // A null action makes disposal do nothing.
      if (Dispose != null)
        Dispose();
    }
  }
}
