/*
 * Dresses the player avatar and records which protective items the player has taken. Start must
 * run first: it groups every Tool in the scene by its message and picks a gender, at random when
 * genderRandom is set. It also hides the other avatar, copies that gender's material set into the
 * _player fields, and finds the bottom, top and shoe renderers. Equip and Release then swap those
 * renderers' materials, play sounds, and add or remove the tool's replay id in _equipments. They
 * also toggle the other tools that share the message. GetResult answers from _equipments.
 */
using UnityEngine;
using DG.Tweening;
using ZALRAZO.Unity.XR;
using System.Collections.Generic;

namespace ZALRAZO.Unity.Activity
{
    public class Equipment : MonoBehaviour
    {
        public enum Gender
        {
            male,
            female
        }
        /// <summary>
        /// Overwritten in Start when genderRandom is set.
        /// </summary>
        public Gender gender;
        
        public GameObject avatarMale;
        public GameObject avatarFemale;
        
        public bool startAsCasual = true;
        public bool genderRandom = true;
        /// <summary>
        /// Transform of the avatar left active; its direct children are searched for the clothing
        /// renderers.
        /// </summary>
        Transform _selectedAvatar;

        /// <summary>
        /// Every tool found in Start, keyed by its message text, so tools of the same kind can be
        /// switched together.
        /// </summary>
        private Dictionary<string, List<Tool>> _cachedTools = new Dictionary<string, List<Tool>>();
        
        /// <summary>
        /// Set in Start from the selected avatar's children; left null when no child name matches.
        /// </summary>
        Renderer _playerBottom;
        Renderer _playerTop;
        Renderer _playerShoes;
        /// <summary>
        /// Casual and equipped materials copied from the male or female public fields in Start, so
        /// the swap methods need not check gender again.
        /// </summary>
        Material _playerBottomCasual;
        Material _playerTopCasual;
        Material _playerShoesCasual;
        Material _playerBottomEquiped;
        Material _playerTopEquiped;
        Material _playerShoesEquiped;

        public Material maleBottomCasual;
        public Material maleTopCasual;
        public Material maleShoesCasual;
        
        public Material maleBottomEquiped;
        public Material maleTopEquiped;
        public Material maleShoesEquiped;
        
        public Material femaleBottomCasual;
        public Material femaleTopCasual;
        public Material femaleShoesCasual;
        
        public Material femaleBottomEquiped;
        public Material femaleTopEquiped;
        public Material femaleShoesEquiped;

        /// <summary>
        /// Names handed to SoundEntityManager.PlaySound when the matching item is put on or taken
        /// off.
        /// </summary>
        public string[] clothSounds = new string[] { "Enfiler_Tenue", "Enfiler_Tenue2" };
        public string[] shoesSounds = new string[] { "shoes" };
        public string[] glovesSounds = new string[] { "gloves" };

        void Start()
        {
            // Tools are gathered once, here; a Tool that appears later is not in the cache, so
            // Equip and Release never toggle it.
            Tool[] tools = GameObject.FindObjectsOfType<Tool>();
            for(int i = 0; i < tools.Length; i++)
            {
                if(!_cachedTools.ContainsKey(tools[i].message))
                {
                    _cachedTools.Add(tools[i].message, new List<Tool>());
                }
                _cachedTools[tools[i].message].Add(tools[i]);
            }

            if(genderRandom)
            {
                // The integer overload of Random.Range excludes its upper bound, so it returns 0
                // or 1 and both cases set a gender.
                switch(UnityEngine.Random.Range(0, 2))
                {
                    case 0:
                        gender = Gender.male;
                        break;
                    case 1:
                        gender = Gender.female;
                        break;
                }
            }

            if(gender == Gender.male)
            {
                avatarFemale.SetActive(false);
                _selectedAvatar = avatarMale.transform;
                _playerBottomCasual = maleBottomCasual;
                _playerTopCasual = maleTopCasual;
                _playerShoesCasual = maleShoesCasual;
                _playerBottomEquiped = maleBottomEquiped;
                _playerTopEquiped = maleTopEquiped;
                _playerShoesEquiped = maleShoesEquiped;
            }
            else
            {
                avatarMale.SetActive(false);
                _selectedAvatar = avatarFemale.transform;
                _playerBottomCasual = femaleBottomCasual;
                _playerTopCasual = femaleTopCasual;
                _playerShoesCasual = femaleShoesCasual;
                _playerBottomEquiped = femaleBottomEquiped;
                _playerTopEquiped = femaleTopEquiped;
                _playerShoesEquiped = femaleShoesEquiped;
            }
            
            // Children are matched by lowercase substring in the order bottoms, shoes, tops. A
            // name holding both "bottoms" and "tops" counts as bottoms, and a later matching child
            // replaces an earlier one.
            for(int i = 0; i < _selectedAvatar.childCount; i++)
            {
                if(_selectedAvatar.GetChild(i).transform.name.ToLower().Contains("bottoms"))
                {
                    _playerBottom = _selectedAvatar.GetChild(i).GetComponent<Renderer>();
                }
                else if(_selectedAvatar.GetChild(i).transform.name.ToLower().Contains("shoes"))
                {
                    _playerShoes = _selectedAvatar.GetChild(i).GetComponent<Renderer>();
                }
                else if(_selectedAvatar.GetChild(i).transform.name.ToLower().Contains("tops"))
                {
                    _playerTop = _selectedAvatar.GetChild(i).GetComponent<Renderer>();
                }
            }
            // Runs after the renderer search because it assigns materials to those renderers.
            if(startAsCasual)
            {
                SwitchToFullCasualCloths();
            }
        }
        
        /// <summary>
        /// Maps a tool's replay id to its message. Equipping the same tool twice keeps one entry,
        /// while two different tools with the same message give two entries.
        /// </summary>
        private Dictionary<string, string> _equipments = new Dictionary<string, string>();
        
        public void Equip(Tool tool)
        {
            string guid = tool.GetComponent<ReplayBehaviour>().replayId;
            // Only these three messages play a sound, and only the first two change materials; any
            // other tool is still recorded below.
            if(tool.message == "Tenue de travail")
            {
                SoundEntityManager.PlaySound(clothSounds, NotifyManager.instance.activeUser.transform.position);
                SwitchWorkClothElement(ClothType.bottom, ClothType.top);
            }
            if(tool.message == "Chaussures de sécurité")
            {
                SoundEntityManager.PlaySound(shoesSounds, NotifyManager.instance.activeUser.transform.position);
                SwitchWorkClothElement(ClothType.shoes);
            }
            if(tool.message == "Gants")
            {
                SoundEntityManager.PlaySound(glovesSounds, NotifyManager.instance.activeUser.transform.position);
            }
            if(!_equipments.ContainsKey(guid))
            {
                _equipments.Add(guid, tool.message);
            }
            // Every other tool with the same message is made inactive while this one is held, so
            // only one item of a kind can be taken at a time; Release turns them back on.
            if(_cachedTools.ContainsKey(tool.message))
            {
                for(int i = 0; i < _cachedTools[tool.message].Count; i++)
                {
                    if(_cachedTools[tool.message][i] != tool)
                    {
                        _cachedTools[tool.message][i].active = false;
                    }
                }
            }
        }
        
        public void Release(Tool tool)
        {
            string guid = tool.GetComponent<ReplayBehaviour>().replayId;
            // Taking off the work clothes plays the cloth sound again; shoes revert silently, and
            // gloves have no visual or sound change on release.
            if(tool.message == "Tenue de travail")
            {
                SoundEntityManager.PlaySound(clothSounds, NotifyManager.instance.activeUser.transform.position);
                SwitchCasualClothElement(ClothType.bottom, ClothType.top);
            }
            if(tool.message == "Chaussures de sécurité")
            {
                SwitchCasualClothElement(ClothType.shoes);
            }
            if(_equipments.ContainsKey(guid))
            {
                _equipments.Remove(guid);
            }
            if(_cachedTools.ContainsKey(tool.message))
            {
                for(int i = 0; i < _cachedTools[tool.message].Count; i++)
                {
                    if(_cachedTools[tool.message][i] != tool)
                    {
                        _cachedTools[tool.message][i].active = true;
                    }
                }
            }
        }
        
        /// <summary>
        /// Picks the public materials for the current gender directly, which are the same materials
        /// Start copied into the _player fields.
        /// </summary>
        void SwitchToFullWorkCloths()
        {
            switch(gender)
            {
                case Gender.male:
                    _playerBottom.material = maleBottomEquiped;
                    _playerShoes.material = maleShoesEquiped;
                    _playerTop.material = maleTopEquiped;
                    break;
                case Gender.female:
                    _playerBottom.material = femaleBottomEquiped;
                    _playerShoes.material = femaleShoesEquiped;
                    _playerTop.material = femaleTopEquiped;
                    break;
            }
        }
        
        void SwitchToFullCasualCloths()
        {
            _playerBottom.material = _playerBottomCasual;
            _playerShoes.material = _playerShoesCasual;
            _playerTop.material = _playerTopCasual;
        }
        
        /// <summary>
        /// Each listed part gets its equipped material; passing none or repeating a part changes
        /// nothing further.
        /// </summary>
        void SwitchWorkClothElement(params ClothType[] cloths)
        {
            if (cloths != null)
            {
                for(int i = 0; i < cloths.Length; i++)
                {
                    switch(cloths[i])
                    {
                        case ClothType.top:
                            _playerTop.material = _playerTopEquiped;
                            break;
                        case ClothType.bottom:
                            _playerBottom.material = _playerBottomEquiped;
                            break;
                        case ClothType.shoes:
                            _playerShoes.material = _playerShoesEquiped;
                            break;
                    }
                }
            }
        }
        
        /// <summary>
        /// Mirror of SwitchWorkClothElement, restoring the casual material for each listed part.
        /// </summary>
        void SwitchCasualClothElement(params ClothType[] cloths)
        {
            if (cloths != null)
            {
                for(int i = 0; i < cloths.Length; i++)
                {
                    switch(cloths[i])
                    {
                        case ClothType.top:
                            _playerTop.material = _playerTopCasual;
                            break;
                        case ClothType.bottom:
                            _playerBottom.material = _playerBottomCasual;
                            break;
                        case ClothType.shoes:
                            _playerShoes.material = _playerShoesCasual;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Scans every recorded tool and returns Success if any carries equipmentName, otherwise
        /// Fail, including when nothing is equipped. With only "Gants" recorded, GetResult("Gants")
        /// is Success and GetResult("Tenue de travail") is Fail.
        /// </summary>
        public Result GetResult(string equipmentName)
        {
            Result result = Result.Fail;
            foreach(KeyValuePair<string, string> pair in _equipments)
            {
                if(pair.Value == equipmentName)
                {
                    result = Result.Success;
                }
            }
            return result;
        }

        public enum ClothType
        {
            top,
            bottom,
            shoes
        }
    }
}
