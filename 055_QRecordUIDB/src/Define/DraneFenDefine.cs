// The Define files import DraneFen.Define and use nothing from it: the namespace is declared here so that
// this part needs no DraneFen assembly.
namespace DraneFen.Define
{
}
