/// <summary>
/// The pet icon of the backpack's pet table (prefab "PetIcon2"); it behaves as PetIconController_v2.
/// </summary>
public class PetIcon2 : PetIconController_v2
{
}
