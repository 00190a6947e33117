using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using TMPro;
using UnityEngine.Events;
using Unity.VisualScripting;
using Echo;

public class ColorPresetSystem : EchoSystem
{
    [Header("Echo")]
    [SerializeField] private Color echoIdentityColor;
    [SerializeField] private Color echoTextColor;

    [Header("Organisation")]
    [SerializeField] private Color orgIdentityColor;
    [SerializeField] private Color orgTextColor;

    [Header("Generic")]
    [SerializeField] private Color genericTransparentColor;
    [SerializeField] private Color genericGreyColor;

    [Header("Debug Options")]
    [SerializeField] private bool ignoreOrganisationColor = false;
    
    private bool useEchoColorAsIdentityColor;

    private SetColorPreset[] colorPresetObjects;

    private AuthenticationSystem _authentication;

    public enum ColorTypes
    {
        EchoIdentity,
        EchoText,
        OrgIdentity,
        OrgText,
        GenericTransparent,
        GenericGrey
    }

    /// <summary>
    /// Fetches the authentication system early so OnEnable can subscribe; if it is missing, the
    /// organisation colour is never set automatically.
    /// </summary>
    private void Awake() 
    {
        _authentication = Echo.EchoApp.GetSharedSystem<Echo.AuthenticationSystem>();
    }

    private void OnEnable()
    {
        if (_authentication != null)
        {
            _authentication.OnAuthSuccess += GetOrgColor;
        }
    }

    private void OnDisable()
    {
        if (_authentication != null)
        {
            _authentication.OnAuthSuccess -= GetOrgColor;
        }
    }

    /// <summary>
    /// The userName argument is unused; the colour comes from the current user's organisation
    /// content.
    /// </summary>
    private void GetOrgColor(string userName)
    {
        Color organisationColor;
        // An unparseable or empty colour string makes the parse fail, which falls back to the Echo
        // identity colour.
        bool convertSuccess = ColorUtility.TryParseHtmlString(_authentication.currentUser.organization_content.identityColor, out organisationColor);
        if (convertSuccess)
        {
            useEchoColorAsIdentityColor = false;
            SetOrganizationColor(organisationColor);
        }
        else
        {
            Debug.Log("[ColorPresetSystem] No organisation color found, using the default!");
            useEchoColorAsIdentityColor = true;
            SetOrganizationColor(echoIdentityColor);
        }
    }

    /// <summary>
    /// A public caller's colour is ignored while the debug flag is set or after the last parse
    /// failed.
    /// </summary>
    public void SetOrganizationColor(Color orgColor)
    {
        if (ignoreOrganisationColor || useEchoColorAsIdentityColor)
        {
            orgIdentityColor = echoIdentityColor;
        }
        else
        {
            orgIdentityColor = orgColor;    
        }
        UpdateOrgColorsInScene();
    }

    /// <summary>
    /// An empty string means no organisation colour is in use; callers should treat it as "use the
    /// default".
    /// </summary>
    public string GetOrgColorHex()
    {
        if (ignoreOrganisationColor || useEchoColorAsIdentityColor)
        {
            return string.Empty;
        }
        else
        {
            // ToHexString comes from the Visual Scripting extensions.
            return orgIdentityColor.ToHexString();
        }
    }

    public Color GetPresetColor(ColorTypes type)
    {
        switch (type)
        {
            case ColorTypes.EchoIdentity:
                return echoIdentityColor;
            case ColorTypes.EchoText:
                return echoTextColor;
            case ColorTypes.OrgIdentity:
                return orgIdentityColor;
            case ColorTypes.OrgText:
                return orgTextColor;
            case ColorTypes.GenericTransparent:
                return genericTransparentColor;
            case ColorTypes.GenericGrey:
                return genericGreyColor;
            // Unknown values fall back to the Echo identity colour.
            default:
                return echoIdentityColor;
        }
    }

    /// <summary>
    /// Re-pushes colours to every SetColorPreset in the scene; presets created later need to ask
    /// for their colour themselves.
    /// </summary>
    private void UpdateOrgColorsInScene()
    {
        colorPresetObjects = FindObjectsOfType<SetColorPreset>();
        foreach (var colorPresetObject in colorPresetObjects)
        {
            colorPresetObject.SetColor(this);
        }
    }

    //used in the Editor only.
    private void OnValidate()
    {
        UpdateOrgColorsInScene();
    }
    /// <summary>
    /// Does not clear useEchoColorAsIdentityColor, so GetOrgColorHex may still return the last
    /// organisation hex.
    /// </summary>
    public void ResetOrganisationColor()
    {
        orgIdentityColor = echoIdentityColor;
        UpdateOrgColorsInScene();
    }
}
