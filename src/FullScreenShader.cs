/*
 * Renders its Camera's image through a material built from lightFieldShader. While enabled, it
 * listens for calibration refreshes, and each refresh copies the calibration at LKGIndex into the
 * material and sends the Camera's output to the display with that same index. The material only
 * exists after Start, so SetLightfieldMaterialSettings throws if a refresh arrives before Start or
 * when the shader was missing.
 */
using UnityEngine;
using LookingGlass;
using UnityEngine.Rendering;
using System;



public class FullScreenShader : MonoBehaviour
{
    public Shader lightFieldShader;

    /// <summary>
    /// Used both to look up the calibration and as the Camera's targetDisplay.
    /// </summary>
    public int LKGIndex;

    Material lightfieldMaterial;
    float aspect;

    void Start()
    {
        if (lightFieldShader == null)
        {
            Debug.LogError("no awesome shader.");
            this.lightfieldMaterial = null;
            return;
        }
        this.lightfieldMaterial = new Material(this.lightFieldShader);
        Settings lkgSettings = HoloplayDevice.GetSettings(HoloplayDevice.Type.Portrait);
    }

    void OnEnable()
    {
        //Refresh lkg names when the calibration changes
        CalibrationManager.onRefresh += RefreshLKGNames;
    }

    void OnDisable()
    {
        CalibrationManager.onRefresh -= RefreshLKGNames;
    }

    private void RefreshLKGNames()
    {
        //Search for assigend LKG in the current loaded calibrations
        Calibration cal;
        // When no calibration exists at LKGIndex, the material and the display are left as they
        // were.
        if (CalibrationManager.TryGetCalibration(LKGIndex, out cal))
        {
            //Set shader specific LKG settings
            SetLightfieldMaterialSettings(cal);
            //Set camera output to the LKG screen
            this.GetComponent<Camera>().targetDisplay = LKGIndex;
        }
    }

    void SetLightfieldMaterialSettings(Calibration cal)
    {
        if (this.lightfieldMaterial == null)
        {
            throw new ArgumentNullException(nameof(lightfieldMaterial));
        }
        this.lightfieldMaterial.SetFloat("pitch", cal.pitch);
        this.lightfieldMaterial.SetFloat("slope", cal.slope);
        this.lightfieldMaterial.SetFloat("center", cal.center);
        this.lightfieldMaterial.SetFloat("subpixelSize", cal.subp);
        this.lightfieldMaterial.SetVector("aspect", new Vector4(this.aspect, this.aspect, 0f));
        this.lightfieldMaterial.SetFloat("verticalOffset", 0f);
    }


    /// <summary>
    /// Every rendered frame is copied to the destination through the light-field material.
    /// </summary>
    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        Graphics.Blit(source, destination, this.lightfieldMaterial);
    }
}
