/*
 * List entry for a spider scenario tool, identified by the identifier of the spider it holds.
 */
using System;
using Echo.Scenario;
using UnityEngine;

namespace Echo.Create.UI
{
    public class SpiderCreateDataEntry : CreateDataEntry
    {
        public SpiderCreateData data;
        public override string Identifier => data.spiderIdentifier;

        /// <summary>
        /// Builds a new entry from a template. It keeps the template's title and thumbnail and sets
        /// a new Guid string as the spider identifier, which is what Identifier returns.
        /// </summary>
        public static SpiderCreateDataEntry FromDefault(SpiderCreateDataEntry defaultEntry)
        {
            SpiderCreateData createData = defaultEntry.data;
            createData.spiderIdentifier = Guid.NewGuid().ToString();
            
            return new SpiderCreateDataEntry
            {
                data = createData,
                title = defaultEntry.title,
                thumbnail = defaultEntry.thumbnail
            };
        }
    }
}
