/*
 * Declares an empty class in the QReocrdDB namespace, with no fields or methods.
 */
using System.Data.SQLite;

namespace QReocrdDB
{
    class CQSystemSetting
    {
    }
}
