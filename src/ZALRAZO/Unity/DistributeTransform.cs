/*
 * Spreads the active children of this object between two marker children named "[" and "]". The
 * markers are found or created on demand and kept at the first and last sibling positions. Arrange
 * resets each child to the markers' midpoint with no rotation, optionally sorts the children by
 * name, pins the first to the left marker and the last to the right, and passes the list to
 * Distribute.Position. The min, max and spacing that this call returns are cached for the
 * read-only properties.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZALRAZO.Unity
{
    public class DistributeTransform : MonoBehaviour
    {
        /// <summary>
        /// Orders by string.Compare on names, which uses the current culture; children with equal
        /// names keep no set order, since List.Sort is unstable.
        /// </summary>
        public class CompareTransformByName : IComparer<Transform>
        {
            public int Compare(Transform a, Transform b)
            {
                return string.Compare(a.name, b.name);
            }
        }

        public bool sortByName;

        private Transform _limitLeft;
        private Transform _limitRight;

        private Vector3 _minMarkPosition;
        private Vector3 _maxMarkPosition;
        private Vector3 _distanceBetween;
        
        /// <summary>
        /// Reading this property can create a GameObject and always moves the marker to the first
        /// sibling position, so even a read changes the hierarchy.
        /// </summary>
        private Transform limitLeft
        {
            get
            {
                if (_limitLeft == null)
                {
                    _limitLeft = CreateLimit("[");
                }
                _limitLeft.SetAsFirstSibling();
                return _limitLeft;
            }
        }

        private Transform limitRight
        {
            get
            {
                if (_limitRight == null)
                {
                    _limitRight = CreateLimit("]");
                }
                _limitRight.SetAsLastSibling();
                return _limitRight;
            }
        }

        /// <summary>
        /// An existing child with this name is reused, so markers placed by hand keep their
        /// positions, while a new marker starts at the parent's origin.
        /// </summary>
        private Transform CreateLimit(string name)
        {
            Transform child = transform.Find(name);
            if (child == null)
            {
                GameObject limit = new GameObject(name);
                child = limit.transform;
                child.parent = transform;
                child.localPosition = Vector3.zero;
                child.localRotation = Quaternion.identity;
            }
            return child;
        }

        public void Arrange()
        {
            List<Transform> list = new List<Transform>();

            // Reading the properties here puts the markers at both ends of the child order before
            // the loop runs.
            _limitLeft = limitLeft;
            _limitRight = limitRight;

            // E.g. a left marker at (0,0,0) and a right marker at (4,0,0) first put every child at
            // (2,0,0).
            Vector3 midOfBoundaries = (_limitRight.transform.localPosition + _limitLeft.transform.localPosition) / 2f;
            for (int i = 0; i < transform.childCount; i++)
            {
                Transform child = transform.GetChild(i);
                // Inactive children stay where they are and take no part in the distribution.
                if ((child.gameObject.activeSelf) && (child != _limitLeft.transform) && (child != _limitRight.transform))
                {
                    child.localPosition = midOfBoundaries;
                    child.localRotation = Quaternion.identity;
                    list.Add(child);
                }
            }

            if (list.Count > 0)
            {
                if (this.sortByName)
                {
                    list.Sort(new CompareTransformByName());
                }

                Transform first = list.First();
                Transform last = list.Last();

                if (first)
                {
                    first.transform.localPosition = _limitLeft.transform.localPosition;
                }
                else
                {
                    list.Insert(0, limitLeft);
                }

                // With a single child, last equals first, so that child sits on the left marker
                // and the right marker itself is appended as the end point.
                if ((last) && (last != first))
                {
                    last.transform.localPosition = _limitRight.transform.localPosition;
                }
                else
                {
                    list.Add(limitRight);
                }

                Transform[] objects = list.ToArray();

                Distribute.Result r = Distribute.Position(objects[0], objects, Distribute.SortAxis.None, Vector3.one);

                _minMarkPosition = r.min;
                _maxMarkPosition = r.max;
                _distanceBetween = r.distanceBetween;
            }
        }

        /// <summary>
        /// These return zero vectors until Arrange has run with at least one active child.
        /// </summary>
        public Vector3 minMarkPosition
        {
            get { return _minMarkPosition; }
        }

        public Vector3 maxMarkPosition
        {
            get { return _maxMarkPosition; }
        }

        public Vector3 distanceBetween
        {
            get { return _distanceBetween; }
        }
    }
}
