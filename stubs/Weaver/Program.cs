// Stand-in for Mirror's weaver (post-compile step). Filled in by the Mirror stand-in work.
namespace Weaver
{
    public static class Program
    {
        public static int Main(string[] args) => 0;
    }
}
