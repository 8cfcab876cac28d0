/*
 * Checks the data loaded at boot. The registries the tests read are filled, turret weapons
 * resolve, and the prelude campaign's factions report enemies and allies. A truncated JSON file
 * raises the error count and yields no entries instead of throwing.
 */
using System;
using System.IO;
using System.Linq;
using JALNERO.Core;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace DFCore.Tests
{
    public class DataTests
    {
        [Fact]
        public void BootFillsEveryRegistry()
        {
            Game.start();

            // Each WeightClass enum value must have its own entry.
            Assert.All(Enum.GetValues(typeof(WeightClass)).Cast<WeightClass>(), w => Assert.True(WeightClassData.listByEnum.ContainsKey(w)));
            // Only the counts are compared here: one port-size entry per PortSizes value.
            Assert.Equal(Enum.GetValues(typeof(PortSizes)).Length, PortSizeData.list.Count);
            // At least one veterancy level must need no XP, so that new ships have a rank.
            Assert.Contains(VeterancyData.list.Values, v => v.xpRequired == 0);
            // Every turret must name a weapon that exists in WeaponData.
            Assert.All(TurretData.list.Values, t => Assert.True(WeaponData.list.ContainsKey(t.weaponIntName)));
            Assert.NotNull(GameDataGlobal.find<ShipData>("Prefabs/Units/Asteroids/asteroidSmall"));
            // A path with no data must give null, not an exception.
            Assert.Null(GameDataGlobal.find<ShipData>("Prefabs/Units/Ships/none"));
            Assert.NotEmpty(SpaceData.list);
            Assert.True(CampaignPackage.stockCampaigns.ContainsKey("campaign/titleScreen"));
            Assert.True(CampaignPackage.stockCampaigns.ContainsKey("official/prelude"));
        }

        [Fact]
        public void FactionsAnswerEnemiesAndAlliesFromTheirFile()
        {
            Game.start();
            FactionData factions = CampaignPackage.getCampaign("official/prelude").factionData;
            Faction player = factions.getById(0);

            Assert.Contains(factions.getById(1), factions.getEnemies(player));
            Assert.DoesNotContain(player, factions.getEnemies(player));
            Assert.DoesNotContain(factions.getById(1), factions.getAllies(player));
        }

        [Fact]
        public void DamagedDataFileIsReportedAndSkipped()
        {
            string folder = Path.Combine(Path.GetTempPath(), "df-damaged-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The JSON stops in the middle of the first ship object.
            File.WriteAllText(Path.Combine(folder, "broken.json"), "{ \"ShipData\": [ { \"prefabName\": ");
            // errorCount keeps growing for the whole run, so the test compares against the value
            // taken just before loading.
            int errors = PlayerLoop.errorCount;

            Assert.Empty(GameData.loadAll<ShipData>(folder, "json"));
            Assert.True(PlayerLoop.errorCount > errors);
        }
    }
}
