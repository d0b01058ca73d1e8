/*
 * Which server flavour is in use, MySQL or MariaDB, or Unknown.
 */
namespace AlveFen.FFrx.Persistence.Db
{
    public enum MySqlType
    {
        Unknown,
        MySql,
        MariaDb
    }
}
