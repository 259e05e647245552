/*
 * The product views the installer can set up; the number of each view goes into download URLs
 * and the settings the installer leaves for Tormera.
 */
namespace ManagedInterfaces
{
    public enum TormeraViewType
    {
        Undefined,
        TormeraOne,
        TormeraFreeware,
        Radio,
        Movie,
        Music,
        MusicRecorder,
        TVRecorder,
        TormeraMusicEdition,
        TormeraZalneTia,
        TormeraRadioEdition,
        TormeraOneEdition,
    }
}
