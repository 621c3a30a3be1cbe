using CyriLin.common_code;
using CyriLin.my_code;
using Xunit;

namespace CyriLin.Tests
{
    public class PanelUtilityTests
    {
        [Fact]
        public void Model_decides_type_and_features_and_disable_effect_clears_the_effects()
        {
            Assert.Equal(panel_type.MONOCOLOR, panel_utility.get_panel_type(panel_model.DAYLED_650_MONOCOLOR));
            var mono = panel_utility.get_func_map(panel_model.DAYLED_650_MONOCOLOR);
            Assert.True(mono.ena_CCT);
            Assert.False(mono.ena_HSI || mono.ena_RGBW || mono.ena_CT);

            Assert.Equal(panel_type.FULLCOLOR, panel_utility.get_panel_type(panel_model.SUPERPANEL_30_FULLCOLOR_SOFT));
            var full = panel_utility.get_func_map(panel_model.SUPERPANEL_30_FULLCOLOR_SOFT);
            Assert.True(full.ena_HSI && full.ena_RGBW && full.ena_effect && full.ena_effect_fire);

            global_data.disable_effect = true;
            try
            {
                full = panel_utility.get_func_map(panel_model.SUPERPANEL_30_FULLCOLOR_SOFT);
                Assert.False(full.ena_effect || full.ena_effect_party || full.ena_effect_fire);
                Assert.True(full.ena_strobe && full.ena_RGBW);
            }
            finally
            {
                global_data.disable_effect = false;
            }
        }
    }
}
