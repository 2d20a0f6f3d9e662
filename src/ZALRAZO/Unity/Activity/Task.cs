/*
 * Keeps a named task's plain items, image items and skills in three separate lists. Callers either
 * add prebuilt objects or let the Add overloads build them from arguments. The building overloads
 * return the new object so it can be set up further. Readers get read-only wrappers over the same
 * lists, so later adds show through them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZALRAZO.Unity.Activity
{
    public class Task : Base
    {
        public readonly string name;

        public readonly string description;

        private List<Item> _items = new List<Item>();

        private List<ImageItem> _images = new List<ImageItem>();

        private List<Skill> _skills = new List<Skill>();

        public Task(string name, string description)
        {
            this.name = name;
            this.description = description;
        }

        public IEnumerable<Item> items
        {
            get
            {
                // The wrapper is a view of the live list, so changing the list while it is being
                // enumerated throws.
                return _items.AsReadOnly();
            }
        }

        public IEnumerable<ImageItem> images
        {
            get
            {
                return _images.AsReadOnly();
            }
        }

        public IEnumerable<Skill> skills
        {
            get
            {
                return _skills.AsReadOnly();
            }
        }

        public virtual Item AddItem(string name, Result result = Result.None, ScoreBase score = null)
        {
            Item item = new Item(name, result, score);
            _items.Add(item);
            return item;
        }

        public virtual void AddItem(Item item)
        {
            _items.Add(item);
        }

        /// <summary>
        /// Appends in the given order with no duplicate check; a null list throws
        /// ArgumentNullException.
        /// </summary>
        public virtual void AddItems(List<Item> items)
        {
            _items.AddRange(items);
        }

        /// <summary>
        /// The image's path and maxSize are passed through to ImageItem unchanged.
        /// </summary>
        public virtual ImageItem AddImage(string name, string path, Vector2Int maxSize, Result result = Result.None, ScoreBase score = null)
        {
            ImageItem item = new ImageItem(name, path, maxSize, result, score);
            _images.Add(item);
            return item;
        }

        public virtual void AddImage(ImageItem image)
        {
            _images.Add(image);
        }

        public virtual Skill AddSkill(string name)
        {
            Skill skill = new Skill(name);
            _skills.Add(skill);
            return skill;
        }

        public virtual void AddSkill(Skill skill)
        {
            _skills.Add(skill);
        }
    }
}
