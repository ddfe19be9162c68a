// Stand-in for CUDLR's CommandAttribute (namespace CUDLR): the mark of a console command; the console is not here.
namespace CUDLR
{
    public class CommandAttribute : System.Attribute { }
}
