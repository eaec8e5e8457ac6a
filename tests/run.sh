#!/usr/bin/env bash
# Builds the solution, then runs the tests of each folder under tests/ in a process of its own: the
# engine stand-in and the game's singletons (game master, world, screens, popups) are one per
# process, as on a device, so one area's game is not handed on to the next area's tests. The new
# player's tutorial and the battle map's stage end on the battle screen, whose battle the battle tests
# play: each runs on its own.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build Game.slnx
failed=0
tutorial=Events.Tests.TutorialTests.NewPlayersTutorial
map=Events.Tests.WorldMapTests
for area in BattleSimulatorTests. GameTests.Framework. GameFramework.Tests. "GameTests.Network.|FullyQualifiedName~Network.Tests." \
    GameTests.Battle. Heroes.Tests. Guild.Tests. GameTests.Shops. "Events.Tests.&FullyQualifiedName!~$tutorial&FullyQualifiedName!~$map" "$tutorial" "$map" \
    Screens.Tests. Popups.Tests.; do
    dotnet test tests/GameTests.csproj --no-build --filter "FullyQualifiedName~$area" || failed=1
done
exit $failed
