using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    // Парсер для операций над массивом частей тела для женских персонажей
    // Вводит операции получения целевого элемента массива BodyPart и контейнера BodyPartContainer для женских персонажей
    // Потомок базового парсера BodyPartParser
    public class FemaleBodyPartsParser : BodyPartParser
    {
        /// <summary>
        /// The first list element is the body part id. A missing id gives null, which skips the
        /// entry.
        /// </summary>
        protected override BodyPart GetTargetObject(List<object> data)
        {
            int id = 0;
            return TryParseFromList(0, data, ref id) ? GameMaster.World.FemaleBarberShop.GetBodyPartByID(id) : null;
        }

        protected override MultiDataContainer<BodyPart, BodyPartData> GetMultipleContainer()
        {
            return GameMaster.World.FemaleBarberShop;
        }
    }
}
