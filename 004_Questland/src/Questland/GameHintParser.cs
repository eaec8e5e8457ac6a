/*
 * Collects game hint texts into World.GameHints. Dictionary payloads are ignored. Each raw value
 * that converts to a string becomes a new GameHint added to the container.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;

namespace Questland
{
    public class GameHintParser : Parser<GameHint, GameHintData>
    {
        protected override void ParseData(Dictionary<string, object> data, GameHintData storage) { }

        public override void ParseCustom(object data)
        {
            var text = default(string);
            
            // Values that do not convert to a string are dropped without adding a hint. Every
            // successful call adds another entry.
            if (Converter.TryConvert(data, ref text))
            {
                var gameHintData = new GameHintData();
                gameHintData.Text = text;
                GameMaster.World.GameHints.AddObject(DataObject<GameHintData>.Create<GameHint>(gameHintData));
            }
        }

        public override void NotifyFinished() { }

        protected override MultiDataContainer<GameHint, GameHintData> GetMultipleContainer()
        {
            return GameMaster.World.GameHints;
        }
    }
}
