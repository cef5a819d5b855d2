/*
 * Holds cache handlers in a list guarded by a reader/writer lock. Process offers a request to each
 * in insertion order under the read lock, stopping at the first OK; Add, Remove and IsTimeOut
 * change the list under the write lock.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
namespace DraneFen.Protocol.Http {
    public class CQHttpCaches : IQHttpCacheManager {
        public CQHttpCaches() {
            this.m_Lock = new ReaderWriterLockSlim();
        }
        public bool Add(IQHttpCache data) {
            this.m_Lock.EnterWriteLock();
            this.m_Caches.Add(data);
            this.m_Lock.ExitWriteLock();
            return true;
        }
        public QHttpCacheResults Process(CQHttpRequest request, CQHttpResponse response, object obj) {
            // With no handlers NoCache is returned; otherwise the last handler's result is
            // returned, which need not be NoCache.
            var results = QHttpCacheResults.NoCache;
            this.m_Lock.EnterReadLock();
            for(int i = 0;i<this.m_Caches.Count;i++) {
                results = this.m_Caches[i].ProcessCache(request, response, obj);
                if(results == QHttpCacheResults.OK) {
                    break;
                }
            }
            this.m_Lock.ExitReadLock();
            return results;
        }
        public bool Remove(IQHttpCache data) {
            this.m_Lock.EnterWriteLock();
            this.m_Caches.Remove(data);
            this.m_Lock.ExitWriteLock();
            return true;
        }
        public bool IsTimeOut(out List<IQHttpCache> datas) {
            datas = new List<IQHttpCache>();
            this.m_Lock.EnterWriteLock();
            // AddRange materializes this query before any Remove, so the list is not changed
            // during enumeration.
            var timeouts = from x in this.m_Caches where x.IsTimeOut() select x;
            datas.AddRange(timeouts);
            for(int i = 0; i < datas.Count; i++) {
                this.m_Caches.Remove(datas[i]);
            }
            this.m_Lock.ExitWriteLock();
            // Always true; expired entries come back through datas.
            return true;
        }
        private System.Threading.ReaderWriterLockSlim m_Lock;
        private List<IQHttpCache> m_Caches = new List<IQHttpCache>();
    }
}
