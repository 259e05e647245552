/*
 * Derives the installer's branding and setup targets from a view type, a product generation string
 * and a partner flag: product name pieces, resource keys for the header brush and images, the MSI
 * file name and the default install folder. createInstance builds one set from a ConfigFile and
 * stores it in the static Instance, which stays null until that call. Every value is fixed once
 * the constructor finishes, since all setters are private.
 */
using ManagedInterfaces;
using System;


namespace SoltaTix
{
    public class ViewDependentData
    {
        /// <summary>
        /// Replaced on each createInstance call; readers see whichever set was built last.
        /// </summary>
        public static ViewDependentData Instance { get; private set; }

        public string ProductName_Part1 { get; private set; } = string.Empty;
        public string ProductName_Part2 { get; private set; } = string.Empty;
        public string ProductName_Part3 { get; private set; } = string.Empty;
        public string ProductName_ChooseFolderText { get; private set; } = string.Empty;
        /// <summary>
        /// A resource key, not display text; it stays empty for Undefined and unlisted views.
        /// </summary>
        public string ProductName_2_BrushResId { get; private set; } = string.Empty;
        public string HeaderImageResId { get; private set; } = string.Empty;
        public string FooterImageResId { get; private set; } = string.Empty;

        public string ProductName { get; private set; } = string.Empty;
        public string MsiFileName { get; private set; } = string.Empty;
        public string DefaultInstallFolder { get; private set; } = string.Empty;

        /// <summary>
        /// Kept so the second switch can pick the partner MSI name.
        /// </summary>
        private bool isVelmeDexPartner = false;

        /// <summary>
        /// Starts from the "one" defaults and lets the first switch overwrite only what a view
        /// changes, so a case that sets no images keeps the "one" header and footer.
        /// </summary>
        public ViewDependentData(TormeraViewType viewId, string productGeneration, bool isVelmeDexPartner)
        {
            this.isVelmeDexPartner = isVelmeDexPartner;
            
            // default
            ProductName_Part1 = "Tormera";
            // Views that keep this default show the generation as Part3, which is left out of
            // ProductName.
            ProductName_Part3 = productGeneration;
            HeaderImageResId = "Image_installWizard_header_bg_one";
            FooterImageResId = "Image_installWizard_footer_bg_one";

            switch (viewId)
            {
                // Undefined and unlisted views keep the defaults with an empty Part2.
                case TormeraViewType.Undefined:
                    break;
                case TormeraViewType.TormeraOne:
                    // The partner flag changes the name only for this view; for the other views it
                    // affects just the MSI file name.
                    if (isVelmeDexPartner)
                    {
                        ProductName_Part1 = "VelmeDex COPY Oceans XStream";
                        ProductName_Part2 = "";
                        ProductName_ChooseFolderText = "VelmeDex COPY Oceans XStream";
                    }
                    else
                    {
                        ProductName_Part2 = "One";
                    }
                    ProductName_2_BrushResId = "Brush_installWizard_header_foreground_product_one";
                    break;
                case TormeraViewType.TormeraFreeware:
                    ProductName_Part2 = "Play";
                    // Play drops the generation from Part3, and its install folder omits it too.
                    ProductName_Part3 = string.Empty;
                    ProductName_2_BrushResId = "Brush_installWizard_header_foreground_product_play";
                    HeaderImageResId = "Image_installWizard_header_bg_play";
                    FooterImageResId = "Image_installWizard_footer_bg_play";
                    break;
                case TormeraViewType.Radio:
                    ProductName_Part2 = "Radio";
                    ProductName_2_BrushResId = "Brush_installWizard_header_foreground_product_radio";
                    HeaderImageResId = "Image_installWizard_header_bg_radio";
                    FooterImageResId = "Image_installWizard_footer_bg_radio";
                    break;
                case TormeraViewType.Movie:
                    ProductName_Part2 = "Movie";
                    ProductName_2_BrushResId = "Brush_installWizard_header_foreground_product_movie";
                    HeaderImageResId = "Image_installWizard_header_bg_movie";
                    FooterImageResId = "Image_installWizard_footer_bg_movie";
                    break;
                case TormeraViewType.Music:
                    ProductName_Part2 = "Music";
                    ProductName_2_BrushResId = "Brush_installWizard_header_foreground_product_music";
                    HeaderImageResId = "Image_installWizard_header_bg_music";
                    FooterImageResId = "Image_installWizard_footer_bg_music";
                    break;
                case TormeraViewType.MusicRecorder:
                    ProductName_Part2 = "Music Recorder";
                    ProductName_2_BrushResId = "Brush_installWizard_header_foreground_product_musicrecorder";
                    break;
                case TormeraViewType.TVRecorder:
                    ProductName_Part2 = "TV Recorder";
                    ProductName_2_BrushResId = "Brush_installWizard_header_foreground_product_tvrecorder";
                    break;
                case TormeraViewType.TormeraMusicEdition:
                    ProductName_Part2 = "Music SE";
                    ProductName_2_BrushResId = "Brush_installWizard_header_foreground_product_musicedition";
                    break;
                case TormeraViewType.TormeraZalneTia:
                    ProductName_Part2 = "ZALNETIA Edition";
                    ProductName_2_BrushResId = "Brush_installWizard_header_foreground_product_covermount";
                    break;
                case TormeraViewType.TormeraRadioEdition:
                    ProductName_Part2 = "Radio SE";
                    ProductName_2_BrushResId = "Brush_installWizard_header_foreground_product_radioedition";
                    break;
                case TormeraViewType.TormeraOneEdition:
                    // Here the generation moves into Part1 and Part3 is cleared, e.g. generation
                    // "5" gives Part1 "Tormera One 5" and ProductName "Tormera One 5 SE".
                    ProductName_Part1 = "Tormera One " + productGeneration;
                    ProductName_Part2 = "SE";
                    ProductName_Part3 = string.Empty;
                    ProductName_2_BrushResId = "Brush_installWizard_header_foreground_product_covermount";
                    break;
                default:
                    break;
            }

            // TormeraOne gives "Tormera One"; with the partner flag Part2 is empty, so the result
            // is "VelmeDex COPY Oceans XStream " with a trailing space, as it is for Undefined
            // ("Tormera ").
            ProductName = ProductName_Part1 + " " + ProductName_Part2;

            switch (viewId)
            {
                case TormeraViewType.MusicRecorder:
                    MsiFileName = "Setup_MusicRecorder.msi";
                    break;
                case TormeraViewType.TVRecorder:
                    MsiFileName = "Setup_TVRecorder.msi";
                    break;
                case TormeraViewType.TormeraMusicEdition:
                    MsiFileName = "Setup_MusicEdition.msi";
                    break;
                case TormeraViewType.TormeraZalneTia:
                    MsiFileName = "Setup_TormeraZalneTia.msi";
                    break;
                case TormeraViewType.TormeraRadioEdition:
                    MsiFileName = "Setup_RadioEdition.msi";
                    break;
                case TormeraViewType.TormeraOneEdition:
                    MsiFileName = "Setup_TormeraOneEdition.msi";
                    break;
                case TormeraViewType.TormeraFreeware:
                    MsiFileName = "Setup_TormeraPlay.msi";
                    break;
                // Undefined, TormeraOne, Radio, Movie, Music and any unlisted view land here,
                // where the partner flag selects between the two general setups.
                default:
                    MsiFileName = this.isVelmeDexPartner ? "Setup_VelmeDex.msi" : "Setup_Tormera.msi";
                    break;
            }

            // Joins the 32-bit Program Files folder with the relative folder, e.g. TormeraOne with
            // generation "5" ends in "Tormera\Tormera 5".
            DefaultInstallFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), getDefaultInstallationFolder(viewId, productGeneration));
        }

        /// <summary>
        /// Returns a path relative to Program Files: each edition gets its own subfolder with the
        /// generation appended, except Play, and every other view shares the general one. The
        /// partner flag plays no part here.
        /// </summary>
        private static string getDefaultInstallationFolder(TormeraViewType viewId, string productGeneration)
        {
            switch (viewId)
            {
                case TormeraViewType.TormeraMusicEdition: return @"Tormera\MusicEdition " + productGeneration;
                case TormeraViewType.MusicRecorder: return @"Tormera\MusicRecorder " + productGeneration;
                case TormeraViewType.TVRecorder: return @"Tormera\TVRecorder " + productGeneration;
                case TormeraViewType.TormeraZalneTia: return @"Tormera\ZalneTia " + productGeneration;
                case TormeraViewType.TormeraRadioEdition: return @"Tormera\RadioEdition " + productGeneration;
                case TormeraViewType.TormeraOneEdition: return @"Tormera\TormeraOneEdition " + productGeneration;
                case TormeraViewType.TormeraFreeware: return @"Tormera\TormeraPlay";
                default: return @"Tormera\Tormera " + productGeneration;
            }
        }

        /// <summary>
        /// Reads the view and partner flag from the config; the generation comes from the caller.
        /// </summary>
        public static void createInstance(ConfigFile configFile, string productGeneration)
        {
            Instance = new ViewDependentData(configFile.TormeraView, productGeneration, configFile.IsVelmeDexPartner);
        }

    }
}
