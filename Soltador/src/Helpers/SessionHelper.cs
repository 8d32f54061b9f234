/*
 * Caches, per XPO Session, the full list of objects of each requested type, loaded once through an
 * XPQuery. Caches live in a static concurrent dictionary keyed by session. An entry is removed
 * when that session raises Disposed. Repeated GetList calls on the same session and type return
 * the same list object.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;

namespace Soltador.Helpers {
    /// <summary>
    /// One list per element type; lists are stored as IList and cast back to List&lt;T&gt; on read.
    /// </summary>
    internal class SessionCache {
        Dictionary<Type, IList> sessionLists = new Dictionary<Type, IList>();

        public List<T> GetList<T>() {
            IList list;
            sessionLists.TryGetValue(typeof(T), out list);
            // A missing entry leaves list null, and casting null yields null, which GetList treats
            // as not yet loaded.
            return (List<T>)list;
        }
        public void SetList<T>(IList list) {
            sessionLists[typeof(T)] = list;
        }
    }

    public static class SessionHelper {
        static SessionCache WireUpSession(Session session) {
            SessionCache cache;
            // Disposed is hooked only when the cache is first created, so each session gets the
            // handler once.
            if(!sessions.TryGetValue(session, out cache)) {
                cache = new SessionCache();
                sessions[session] = cache;
                session.Disposed += session_Disposed;
            }
            return cache;
        }

        /// <summary>
        /// Unhooks and drops the cache so the static dictionary no longer refers to the disposed
        /// session.
        /// </summary>
        static void session_Disposed(object sender, EventArgs e) {
            Session session = sender as Session;
            session.Disposed -= session_Disposed;
            SessionCache removed;
            sessions.TryRemove(session, out removed);
        }

        public static List<T> GetList<T>(this Session session) {
            SessionCache cache = WireUpSession(session);
            List<T> list = cache.GetList<T>();
            // An empty query result is cached as an empty list, so the type is not queried again
            // for this session.
            if(list == null) {
                list = new XPQuery<T>(session).ToList();
                cache.SetList<T>(list);
            }
            return list;
        }

        static ConcurrentDictionary<Session, SessionCache> sessions = new ConcurrentDictionary<Session, SessionCache>();
    }
}
