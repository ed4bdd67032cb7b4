/*
 * Holds an immutable pair of bounds of any type; nothing checks the order of From and To.
 */
namespace Rallevex.Utils
{
  public struct Range<T>
  {
    public Range(T from, T to)
    {
      mFrom = from;
      mTo = to;
    }

    public T From
    {
      get { return mFrom; }
    }

    public T To
    {
      get { return mTo; }
    }

    private readonly T mFrom;
    private readonly T mTo;
  }
}
