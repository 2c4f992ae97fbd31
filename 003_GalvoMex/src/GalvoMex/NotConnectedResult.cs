/*
 * A failed result that always reports NotConnected as true.
 */
namespace GalvoMex
{
  public class NotConnectedResult : FailedResult
  {
    public NotConnectedResult() : base("Not Connected")
    {
    }

    public NotConnectedResult(string error) : base(error)
    {
    }

    public NotConnectedResult(System.Exception exception) : base(exception)
    {
    }

    public override bool NotConnected
    {
      get { return true; }
    }

    public override string ToString()
    {
      // The text stays fixed whatever error or exception was passed in.
      return "Not Connected";
    }
  }
}
