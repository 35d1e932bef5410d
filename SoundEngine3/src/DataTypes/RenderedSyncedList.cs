/*
 * Keeps two copies of a list. All reads go through the local List. RenderedReadableList is changed
 * only by actions posted to the SoundEngine. Each change is made to the local list at once, and
 * the same change is posted for the render copy. The render copy therefore catches up only once
 * the posted actions have run. Sort and UpdateRendererList post a whole snapshot instead of a
 * single change.
 */
using SharpDepend.Classes.Collections;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SoundEngine3.DataTypes {
    public class RenderedSyncedList<T> : IList<T> {

        /// <summary>
        /// Render-side copy. In this code it is changed only inside posted actions.
        /// </summary>
        public LowAccurateThreadSafeList<T> RenderedReadableList { get; private set; } = new LowAccurateThreadSafeList<T>(32, default(T));

        List<T> mList = new List<T>(32);
        SoundEngine mSoundengine;

        public RenderedSyncedList(SoundEngine soundEngine) {
            mSoundengine = soundEngine;
        }

        public T this[int index] {
            get {
                return mList[index];
            }
            set {
                mList[index] = value;
                // The lambda captures index and value now, so later local changes don't alter what
                // it writes.
                mSoundengine.Post(new Action(() => {
                    RenderedReadableList[index] = value;
                }));
            }
        }

        public int Count {
            get { return mList.Count; }
        }

        public bool IsReadOnly {
            get { return false; }
        }

        public void Add(T item) {
            mList.Add(item);
            mSoundengine.Post(new Action(() => {
                RenderedReadableList.Add(item);
            }));
        }

        public void Clear() {
            mList.Clear();
            mSoundengine.Post(new Action(() => {
                RenderedReadableList.Clear();
            }));
        }

        public bool Contains(T item) {
            return mList.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex) {
            mList.CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator() {
            return mList.GetEnumerator();
        }

        public int IndexOf(T item) {
            return mList.IndexOf(item);
        }

        public void Insert(int index, T item) {
            mList.Insert(index, item);
            mSoundengine.Post(new Action(() => {
                RenderedReadableList.Insert(index, item);
            }));
        }

        public bool Remove(T item) {
            var returnvalue = mList.Remove(item);
            // The removal is posted even when the item wasn't found locally.
            mSoundengine.Post(new Action(() => {
                RenderedReadableList.Remove(item);
            }));
            return returnvalue;
        }

        public void RemoveAt(int index) {
            mList.RemoveAt(index);
            mSoundengine.Post(new Action(() => {
                // Insert and RemoveAt post the same index. It stays correct only while the render
                // copy has the same layout when the action runs.
                RenderedReadableList.RemoveAt(index);
            }));
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return mList.GetEnumerator();
        }

        public void Sort() {
            // Sorting has no single change to post, so the whole list is resent.
            mList.Sort();
            UpdateRendererList();
        }

        /// <summary>
        /// Resends the full local list to the render copy. It can be called on its own to bring the
        /// two back in line.
        /// </summary>
        public void UpdateRendererList() {
            List<T> snapshot = new List<T>(mList);
            mSoundengine.Post(new Action(() => {
                // Runs on the render thread with a copy taken at post time, so the render copy
                // stays in step with the other posted actions. Clear(true) is used only when
                // the list grew.
                bool resize = snapshot.Count > RenderedReadableList.Count;
                RenderedReadableList.Clear(resize);
                RenderedReadableList.AddRange(snapshot);
            }));
        }
    }
}
