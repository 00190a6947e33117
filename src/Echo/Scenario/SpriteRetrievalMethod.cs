/*
 * Where a sprite comes from: a project reference or a remote user-uploaded file.
 */
using UnityEngine;

namespace Echo.Scenario {
    public enum SpriteRetrievalMethod {
        [InspectorName("Project Reference")] CLIENT_PROJECT_REFERENCE,
        [InspectorName("Remote Reference")] REMOTE_USER_UPLOAD_REFERENCE
    }
}
