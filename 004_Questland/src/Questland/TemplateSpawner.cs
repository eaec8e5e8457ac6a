/*
 * Fills row transforms with copies of a template and keeps them in a jagged array indexed by row,
 * then column. TemplateSpawnerConfig supplies the template, the rows, a fixed or per-row column
 * count, a per-cell template choice, and optional setup and message hooks. Spawn first creates
 * every element across all rows and only then runs the setup pass. It does nothing again until
 * Clear has destroyed the elements.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Questland
{
    #region Config

    [System.Serializable]
    public class TemplateSpawnerConfig
    {
        public GameObject Template;

        [NotNull]
        public SelectTemplate SelectTemplateAction = (template, id, columnId, parent) => template;

        /// <summary>
        /// When set, the object chosen for row 0, column 0 is moved under its row instead of
        /// copied, so Clear later destroys it along with the copies.
        /// </summary>
        public bool UseTemplateAsFirstElement;
        public int ElementsPerRow;
        public Transform[] RowsTransforms;

        public bool SendMessageToSpawnedObjects;
        public object CustomOnSpawnMessageParameter;

        [CanBeNull]
        public SetupObject SetupAction;

        /// <summary>
        /// When present, its result replaces ElementsPerRow for that row. For example, returning 3
        /// for row 0 and 1 for row 1 gives rows of three elements and one element.
        /// </summary>
        [CanBeNull]
        public GetElementsPerRow GetElementssPerRowAction;

        public delegate void SetupObject(GameObject spawnedObject, int rowId, int columnId);

        public delegate GameObject SelectTemplate(GameObject template, int rowId, int columnId, Transform targetParent);

        public delegate int GetElementsPerRow(int rowIndex, Transform targetRowTransform);
    }

    #endregion

    #region Message Params

    public class OnSpawnedMessageParams
    {
        public int Row;
        public int Column;
        public int ColumnsInRowCount;
        public object CustomParameter;
    }

    #endregion

    #region Spawner

    public class TemplateSpawner
    {
        protected readonly TemplateSpawnerConfig _config;

        public bool HasSpawned { get; private set; }
        public GameObject[][] SpawnedObjects { get; private set; }

        public TemplateSpawner(TemplateSpawnerConfig config)
        {
            this._config = config;
        }

        public bool Spawn()
        {
            if (HasSpawned)
                return false;

            SpawnObjects();

            SetupObjects();

            HasSpawned = true;

            return true;
        }

        private void SpawnObjects()
        {
            SpawnedObjects = new GameObject[_config.RowsTransforms.Length][];
            // Clones are made from the hidden template, and each one is switched on only after it
            // sits under its row parent.
            _config.Template.SetActive(false);

            for (var i = 0; i < _config.RowsTransforms.Length; i++)
            {
                var parent = _config.RowsTransforms[i];
                var columnCount = _config.ElementsPerRow;

                if (_config.GetElementssPerRowAction != null)
                {
                    columnCount = _config.GetElementssPerRowAction(i, parent);
                }

                var currentSpawned = new GameObject[columnCount];
                SpawnedObjects[i] = currentSpawned;

                for (var j = 0; j < columnCount; j++)
                {
                    var template = _config.SelectTemplateAction(_config.Template, i, j, parent);
                    GameObject element;

                    if (_config.UseTemplateAsFirstElement && i == 0 && j == 0)
                    {
                        element = template;
                        element.transform.SetParent(parent, false);
                    }
                    else
                    {
                        element = GameObject.Instantiate(template, parent, false);
                    }

                    element.SetActive(true);
                    currentSpawned[j] = element;
                }
            }
        }

        private void SetupObjects()
        {
            // Runs only after all rows exist, so SetupAction and message receivers can read
            // SpawnedObjects for any cell.
            for (var row = 0; row < SpawnedObjects.Length; row++)
            {
                var rowObjects = SpawnedObjects[row];
                var column = 0;
                foreach (var instance in rowObjects)
                {
                    if (_config.SetupAction != null)
                        _config.SetupAction(instance, row, column);

                    if (_config.SendMessageToSpawnedObjects)
                        instance.SendMessage("TemplateSpawner_OnSpawned",
                            new OnSpawnedMessageParams()
                            {
                                Row = row,
                                Column = column,
                                ColumnsInRowCount = rowObjects.Length,
                                CustomParameter = _config.CustomOnSpawnMessageParameter
                            }, SendMessageOptions.DontRequireReceiver);

                    column++;
                }
            }
        }

        public bool Clear()
        {
            if (!HasSpawned)
                return false;

            for (int i = 0; i < SpawnedObjects.Length; i++)
            {
                foreach (var item in SpawnedObjects[i])
                {
                    // Elements already destroyed elsewhere compare equal to null and are skipped.
                    if (item != null)
                        GameObject.Destroy(item);
                }
            }

            SpawnedObjects = null;

            HasSpawned = false;

            return true;
        }
    }

    #endregion
}
