// Namespaces that files name in a using and that hold no type of this part.
namespace QRecordService.HDD
{
}

namespace RecordBrowser.Define
{
}
