/*
 * Holds IR drop calibration settings: a save location, a cable type and a cable name.
 */
namespace AppFrameWork.WebAppModels
{
  public class IRDropCalibrationModel
  {
    public int SaveLocation;
    public int CableType;
    public string CableName;
    public IRDropCalibrationModel()
    {
        SaveLocation = 0;
        CableType = 0;
        CableName = "";
    }
    }
}
