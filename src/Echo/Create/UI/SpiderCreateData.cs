/*
 * Creation data for the Spider tool: an identifier string and a group id, plus a title and a
 * default identifier.
 */
namespace Echo.Create.UI {
    public struct SpiderCreateData {
        public const string SPIDER_TITLE = "Spider";
        public const string DEFAULT_SPIDER_IDENTIFIER = "1f0cdd48fe104c74b75e3f227e205c87";

        public string spiderIdentifier;
        public int groupId;
    }
}
