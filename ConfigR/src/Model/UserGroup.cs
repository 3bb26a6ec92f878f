/*
 * Holds a user's group and its group type, whose name gives the user's role.
 */
namespace ConfigR.Model
{
    public class UserGroup
    {
        public string Name { get; set; }
        public GroupType GroupType { get; set; }
    }

    public class GroupType
    {
        public string Name { get; set; }
    }
}
