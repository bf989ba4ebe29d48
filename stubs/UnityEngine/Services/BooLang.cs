// Stand-in for Boo.Lang runtime: the List<T> that TextureManager uses (a thin System.Collections.Generic.List<T>).
namespace Boo.Lang
{
    public class List<T> : System.Collections.Generic.List<T>
    {
        public List()
        {
        }
    }
}
