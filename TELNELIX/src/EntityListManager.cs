/*
 * Keeps, for each open drawing, a list of object ids that the user can step through in a ring,
 * zoom to and select again. InitInstance builds or replaces the manager for a document, taking the
 * objects selected before the command when no list is given. GetInstance later fetches that
 * manager from the shared static dictionary. Each move prints the position in the form set by the
 * global configuration, which is read only when first needed. Zooming uses either the configured
 * extents-based zoom or the ZOOM Object command, then makes the object the current selection.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using NLog;
using TELNELIX.Utils;
using TELNELIX.Configuration.TextConfiguration;
using TELNELIX.Enums;

namespace TELNELIX
{
    internal class EntityListManager
    {
        /// <summary>
        /// Shared by every manager, so a successful reload in any instance replaces it for all of
        /// them, while each instance keeps its own _gcfgReloaded flag.
        /// </summary>
        static GlobalConfig _gcfg;

        Document _doc;
        ObjectId[] _list;
        /// <summary>
        /// Zero-based position in _list; it stays within 0.._list.Length-1 because every move wraps
        /// around.
        /// </summary>
        int _currentIndex;
        /// <summary>
        /// Set after the first successful read, so a manager reads the configuration at most once
        /// in its lifetime; a failed read is tried again on the next print or zoom.
        /// </summary>
        bool _gcfgReloaded;

        private EntityListManager(Document doc, ObjectId[] list)
        {
            _doc = doc;
            _list = list;
            // Starts at the first element without printing anything.
            MoveToFront(false);
        }

        public static void InitInstance(Document doc, ObjectId[] list, bool showMessages)
        {
            // A null list means the objects already selected in the editor are used.
            if (list == null)
            {
                var ssRes = doc.Editor.SelectImplied();
                // ssRes.Value can be null when the prompt did not succeed; a using block on null
                // simply skips disposal.
                using (ssRes.Value)
                {
                    if (ssRes.Status == PromptStatus.OK)
                    {
                        list = ssRes.Value.GetObjectIds();
                    }

                    if (showMessages && (list == null || !list.Any()))
                    {
                        doc.Editor.WriteLine("Prieš kviesdami komandą, privalote pažymėti objektus. Komanda nutraukta.");
                    }
                }
            }

            // An empty result removes any earlier manager for this document rather than leaving
            // the old list active.
            if (list != null && list.Any())
            {
                _instances[doc] = new EntityListManager(doc, list);
                if (showMessages)
                {
                    doc.Editor.WriteLine("Sąrašo valdymas pradėtas.");
                }
            }
            else
            {
                _instances.Remove(doc);
            }
        }

        /// <returns>Ar konfigūracija teisingai atkrauta (ir teisingai įvertinta esanti reikšmė).</returns>
        private bool ReloadConfig()
        {
            if (_gcfgReloaded) return true;

            // A null result means the default configuration could not be read or did not pass
            // validation.
            var newGcfg = TextConfigReader.Instance.ReadAndValidateDefaultConfig(new TextConfigValidator(_doc.Editor), _logger);

            if (newGcfg == null)
            {
                return false;
            }

            _gcfg = newGcfg;
            _gcfgReloaded = true;

            return true;
        }

        public static EntityListManager GetInstance(Document doc)
        {
            if (!_instances.ContainsKey(doc))
            {
                doc.Editor.WriteLine("Sąrašas neegzistuoja.");
                // Callers must check for null; the message has already been written.
                return null;
            }

            return _instances[doc];
        }

        public void MoveToFront(bool printPos)
        {
            _currentIndex = 0;
            if (printPos)
            {
                PrintCurrentPosition(isFirst: (_currentIndex == 0), isLast: (_currentIndex == (_list.Length - 1)));
            }
        }

        public void MoveNext()
        {
            // With 3 objects, index 2 becomes 3, which resets to 0 and reports the first element.
            _currentIndex++;
            if (_currentIndex >= _list.Length)
            {
                _currentIndex = 0;
            }
            PrintCurrentPosition(isFirst: (_currentIndex == 0), isLast: (_currentIndex == (_list.Length - 1)));
        }

        public void MovePrevious()
        {
            // With 3 objects, index 0 becomes -1 and jumps to 2, the last element.
            _currentIndex--;
            if (_currentIndex < 0)
            {
                _currentIndex = _list.Length - 1;
            }
            PrintCurrentPosition(isFirst: (_currentIndex == 0), isLast: (_currentIndex == (_list.Length - 1)));
        }

        private void PrintCurrentPosition(bool isFirst, bool isLast)
        {
            if (!ReloadConfig())
            {
                return;
            }

            // In Arrows mode only the ends are reported; a one-element list is both first and
            // last, so both messages are written.
            if (_gcfg.ObjectListManagerMessageMode == ObjectListManagerMessageMode.Arrows)
            {
                if (isFirst)
                {
                    _doc.Editor.WriteLine("Pasiektas pirmas sąrašo elementas.");
                }
                if (isLast)
                {
                    _doc.Editor.WriteLine("Pasiektas paskutinis sąrašo elementas.");
                }
            }
            else if (_gcfg.ObjectListManagerMessageMode == ObjectListManagerMessageMode.CounterProgress)
            {
                // Shown one-based: index 0 of 3 prints 1/3.
                _doc.Editor.WriteLine("{0}/{1}", _currentIndex + 1, _list.Length);
            }
        }

        public void ZoomCurrent()
        {
            var currentId = _list[_currentIndex];
            // Checked before the configuration is loaded, so an erased object is reported even if
            // the configuration cannot be read.
            if (currentId.IsErased)
            {
                _doc.Editor.WriteLine("Šio objekto brėžinyje nebėra.");
                return;
            }

            // If the configuration cannot be read, nothing is zoomed or selected.
            if (!ReloadConfig())
            {
                return;
            }

            // Extents-based zoom needs both values; if either is missing, the built-in ZOOM Object
            // command is used instead.
            if (_gcfg.ObjectListManagerZoomScale.HasValue && _gcfg.ObjectListManagerMaxZoom.HasValue)
            {
                using (var t = _doc.TransactionManager.StartTransaction())
                {
                    var ext = ((Entity)currentId.GetObject(OpenMode.ForRead)).TryGetExtents();
                    if (ext == null)
                    {
                        _doc.Editor.WriteLine("Šis objektas neturi geometrijos.");
                        // Returns without committing; the using block disposes the transaction,
                        // and the selection is left unchanged.
                        return;
                    }

                    _doc.Editor.ZoomTo(ext.Value, minSize: _gcfg.ObjectListManagerMaxZoom.Value, scale: _gcfg.ObjectListManagerZoomScale.Value);
                    t.Commit();
                }
            }
            else
            {
                _doc.Editor.Command("_.ZOOM", "_object", currentId, "");
            }

            // Makes the current object the implied selection, which is the one the next command
            // will pick up.
            _doc.Editor.SetImpliedSelection(new[] { currentId });
        }

        public void SelectAll()
        {
            // Stops only when every listed object is erased; otherwise the whole list is passed on
            // as the selection.
            if (!_list.Any(id => !id.IsErased))
            {
                _doc.Editor.WriteLine("Nei vieno iš sąraše esančių objektų brėžinyje nebėra.");
                return;
            }

            _doc.Editor.SetImpliedSelection(_list);
        }

        /// <summary>
        /// To be subscribed on <see cref="DocumentCollection" /> object.
        /// </summary>
        public static void DocumentManager_DocumentToBeDestroyed(object sender, DocumentCollectionEventArgs e)
        {
            // Drops the manager of a closing drawing so the dictionary no longer holds that
            // document.
            _instances.Remove(e.Document);
        }

        /// <summary>
        /// Keyed by document, so there is at most one manager per drawing, and each InitInstance
        /// call replaces the previous one.
        /// </summary>
        private static Dictionary<Document, EntityListManager> _instances = new Dictionary<Document, EntityListManager>();

        private static readonly Logger _logger = TelneLixLogManager.Instance.GetCurrentClassLogger();
    }
}
