/*
 * Drives the reading aid view model as the program's buttons do and checks the mask type, the
 * height ratio and the status it posts. Each SetReadingAidsMode call with true moves the aid from
 * off to highlight, then to dark mask, then back to off. False turns it off. SetViewHeight steps
 * the ratio through presets, and the posted status lets another view model follow the aid.
 */
using System.Collections.Generic;
using com.dormetro.windows.VisualizerLTSE.MainWindowController;
using com.dormetro.windows.VisualizerLTSE.ReadingAidsKit;
using Xunit;
using AidsType = com.dormetro.windows.VisualizerLTSE.ReadingAidsKit.VLReadingAidsViewModel.ReadingAidsType;

namespace com.dormetro.Tests.VisualizerLTSECapture
{
    /// <summary>
    /// The reading aid the mask shows: highlight, then dark mask, each with its height presets.
    /// </summary>
    public class VLReadingAidsViewModelTests
    {
        [Fact]
        public void ReadingAidsCycleAndStepThroughTheirHeightPresets()
        {
            VLReadingAidsViewModel viewModel = new VLReadingAidsViewModel();
            bool posted = false;
            // Keeps the last posted status, so the test sees what a listener would be told.
            viewModel.PostReadingAidsStatus = (sender, isAction) => posted = isAction;

            // Going from off to highlight gives ratio 8 and posts true.
            viewModel.SetReadingAidsMode(this, true);
            Assert.Equal(AidsType.ReadingHighLight, viewModel.MaskType);
            Assert.Equal(8.0, viewModel.ViewHeightRatio);
            Assert.True(posted);

            // With true as the last argument, highlight goes from 8 to 6. With false, in dark
            // mask, 8 goes to 12.
            viewModel.SetViewHeight(this, true, true);
            Assert.Equal(6.0, viewModel.ViewHeightRatio);

            viewModel.SetReadingAidsMode(this, true);
            Assert.Equal(AidsType.DarkMask, viewModel.MaskType);
            Assert.Equal(8.0, viewModel.ViewHeightRatio);
            viewModel.SetViewHeight(this, true, false);
            Assert.Equal(12.0, viewModel.ViewHeightRatio);

            // False turns the aid off whichever mask is showing, and posts false.
            viewModel.SetReadingAidsMode(this, false);
            Assert.Equal(AidsType.None, viewModel.MaskType);
            Assert.False(viewModel.IsAction);
            Assert.False(posted);
        }

        [Fact]
        public void DarkMaskTakesOneOfItsOwnPresetsAfterTheFourthHighlightPreset()
        {
            // Two steps in highlight give 8, 6, 5. Switching to dark mask from 5 gives 16, not the
            // 8 it gives when switching from the starting preset.
            VLReadingAidsViewModel viewModel = new VLReadingAidsViewModel();
            viewModel.SetReadingAidsMode(this, true);
            viewModel.SetViewHeight(this, true, true);
            viewModel.SetViewHeight(this, true, true);
            Assert.Equal(5.0, viewModel.ViewHeightRatio);

            viewModel.SetReadingAidsMode(this, true);
            Assert.Equal(AidsType.DarkMask, viewModel.MaskType);
            Assert.Equal(16.0, viewModel.ViewHeightRatio);
        }

        [Fact]
        public void ThreeClicksGiveHighlightDarkMaskAndOffAndTheMenuButtonFollows()
        {
            // As VLMainInterface joins them; each click of the menu button posts true to the aid.
            // (VLMenuViewModel's click handler itself needs WPF, which Mono lacks.)
            VLMenuViewModel menu = new VLMenuViewModel();
            VLReadingAidsViewModel viewModel = new VLReadingAidsViewModel();
            // The menu receives each posted status, so its IsReadingAidsAction follows the aid.
            viewModel.PostReadingAidsStatus = menu.ReceiveReadingAidsStatus;
            List<string> shown = new List<string>();

            for (int i = 0; i < 3; i++)
            {
                // The third call, though it passes true, turns the aid off, and the menu follows
                // with False.
                viewModel.SetReadingAidsMode(menu, true);
                shown.Add(viewModel.MaskType + " " + menu.IsReadingAidsAction);
            }

            Assert.Equal(new[] { "ReadingHighLight True", "DarkMask True", "None False" }, shown);
        }
    }
}
