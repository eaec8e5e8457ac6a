/*
 * Shows the boss challenge's small graphic as a child sprite of this object, loading the preview
 * asynchronously whenever the component is enabled. UpdateGraphic returns early while a load is
 * pending or when the current id is already shown. Otherwise it destroys the previous preview and
 * treats id 0 as no graphic.
 */
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class MiniBossLoaderBehaviour : MonoBehaviour
    {
        [SerializeField]
        private SpriteRenderer _baseSpriteRenderer;

        private int _loadedGraphicsID = 0;
        private GameObject _loadedObject = null;

        private bool _isLoading = false;

        private void OnEnable()
        {
            UpdateGraphic();
        }

        void UpdateGraphic()
        {
            if (_isLoading)
                return;
            
            int gid = GameMaster.World.BossChallenge.SmallGraphicId;
            if (_loadedGraphicsID == gid)
                return;
            
            // Set before the request so that another enable during loading cannot start a second
            // load.
            _isLoading = true;

            if(_loadedObject != null)
            {
                GameObject.Destroy(_loadedObject);
                _loadedObject = null;
            }

            if(gid == 0)
            {
                _isLoading = false;
                return;
            }

            ResourceLoader.LoadMonsterPreview(gid, (Sprite sprite) =>
            {
                _isLoading = false;
                // Cleared before the checks, so a failed or abandoned load records no id and the
                // next enable tries again.
                _loadedGraphicsID = 0;

                // The Unity null check on this also catches a component destroyed while loading.
                if (sprite == null || this == null || this.Destroyed()) return;
                
                _loadedObject = new GameObject("boss_preview");
                _loadedObject.transform.parent = this.transform;
                _loadedObject.transform.localPosition = Vector3.zero;

                _loadedGraphicsID = gid;

                SpriteRenderer sr = _loadedObject.AddComponent<SpriteRenderer>();
                sr.sprite = sprite;
                // Copying the base renderer's sorting layer and order draws the preview at the
                // same depth.
                sr.sortingLayerID = _baseSpriteRenderer.sortingLayerID;
                sr.sortingOrder = _baseSpriteRenderer.sortingOrder;


                _loadedObject.layer = gameObject.layer;
                _loadedObject.transform.localScale = Vector3.one;
            });
        }
    }
}
