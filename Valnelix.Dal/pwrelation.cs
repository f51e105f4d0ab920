using System;
using System.Collections;
using System.Collections.Generic;

using Valnelix.Util;

namespace Valnelix.Dal {
	/// <summary>
	/// Container for single connecting entity of multiple entries with dictionary for fast lookups
	/// </summary>
	internal class Related : IComparable {
		internal int id;
		internal DateTime createddate, deleteddate;
		
		/// <summary>
		/// Without a date, DeletedDate is NULLDATE. With only a created date it is VALNELIX_EPOCH.
		/// </summary>
		public Related(int nid) {
			id=nid;
			createddate=DateTime.Now;
			deleteddate=Constant.NULLDATE;
		}
		
		public Related(int nid, DateTime cdate) {
			id=nid;
			createddate=cdate;
			deleteddate=Constant.VALNELIX_EPOCH;
		}
		
		public Related(int nid, DateTime cdate, DateTime ddate) {
			id=nid;
			createddate=cdate;
			deleteddate=ddate;
		}
		
		public int CompareTo(Object obj) {
			// Orders by creation date. Different ids created at the same moment also compare as 0.
			if (((Related)obj).id!=id) return createddate.CompareTo(((Related)obj).createddate);
			return 0;
		}
	}
	
	/// <summary>
	/// Container for multiple Related entries with dictionary for fast lookups
	/// </summary>
	internal class Relation {
		public System.Type Class;
		public System.Type RelatedClass;
		public string RelationTableName;
		public bool IsParentChildRelation;
		
		public string ColName;
		public string RelatedColName;
		
		public Dictionary<int, List<Related>> Relations;
		
		public Relation ReverseRelation;
		
		internal bool Loading = false;
		
		private static readonly object pairLock = new object();
		
		public static Related Find(List<Related> reld, int rid) {
			lock (reld) {
				foreach (Related e in reld) {
					if (e.id==rid) return e;
				}
			}
			return null;
		}

		public static bool Remove(List<Related> reld, int rid) {
			lock (reld) {
				foreach (Related e in reld) {
					if (e.id==rid) {
						// Returns right after Remove, so the list is not enumerated again after
						// being changed. Only the first match is removed.
						reld.Remove(e);
						return true;
					}
				}
			}
			return false;
		}
 
		/// <summary>
		/// constructor used for generic many-to-many realtions 
		/// </summary>
		public Relation(System.Type clss, System.Type rclss, string tbl, bool prntchld) {
			Class=clss;
			RelatedClass=rclss;
			RelationTableName=tbl;
			IsParentChildRelation=prntchld;
		    // Column names are the table name plus "ID", so table Room gives RoomID.
		    ColName=string.Format("{0}ID", PWDataObject.GetTableName(clss));
			RelatedColName=string.Format("{0}ID", PWDataObject.GetTableName(rclss));
		}
		
		public bool   AreRelated(    int id, int rid) { return Relations.ContainsKey(id) && Find(Relations[id], rid)!=null; }
		public Related      GetRelated(    int id, int rid) { return  (!Relations.ContainsKey(id))? null: Find(Relations[id], rid); }
		public bool   WereAllreadyRelated(int id, int rid, DateTime date) {
			if (!Relations.ContainsKey(id)) return false;
			var rel=Find(Relations[id], rid);
			// A deleted date earlier than the created date marks a live link. Created at t=1 and
			// deleted at t=10 gives true for t=5 and false for t=10.
			return rel!=null && rel.createddate<=date && (rel.deleteddate<rel.createddate || rel.deleteddate>date);
		}
		public bool   HasRelations(  int id          ) { return Relations.ContainsKey(id); }
		/// <summary>
		/// Requires ReverseRelation to be set.
		/// </summary>
		public bool   IsRelated(             int rid ) { return ReverseRelation.HasRelations(rid); }



		/// <summary>
		/// internal working of Relate(int id, int rid, DateTime cdate, DateTime ddate)
		/// </summary>
		protected void _relate(int id, int rid, DateTime cdate, DateTime ddate) {
			// Duplicate pairs are not checked, so relating twice stores two entries. Refresh is
			// skipped while Loading.
			if (!Relations.ContainsKey(id)) Relations.Add(id, new List<Related>(1));
			Relations[id].Add(new Related(rid, cdate, ddate));
			
			if (!Loading) { PWClassObject.Get(Class, id).Refresh(); PWClassObject.Get(RelatedClass, rid).Refresh(); }
		}
		
		/// <summary>
		/// internal working of Unrelate(int id, int rid)
		/// </summary>
		protected void _unrelate(int id, int rid) {
			// Objects are refreshed only when an entry was actually removed.
			if (Relations!=null && Relations.ContainsKey(id) && Remove(Relations[id], rid)) { if (Relations[id].Count==0) Relations.Remove(id); PWClassObject.Get(Class, id).Refresh(); PWClassObject.Get(RelatedClass, rid).Refresh(); }
		}
		
		/// <summary>
		/// internal working of UnrelateAll(int id)
		/// </summary>
		protected void _unrelate(int id) {
			if (Relations!=null && Relations.Remove(id)) PWClassObject.Get(Class, id).Refresh();
		}
		
		/// <summary>
		/// internal working of UnrelateRelated(int rid)
		/// </summary>
		protected void _unrelateRelated(int rid) {
			if (Relations!=null) 
			foreach (KeyValuePair<int, List<Related>> KVP in Relations) 
			if (Remove(KVP.Value, rid)) PWClassObject.Get(Class, KVP.Key).Refresh();
			// The related object is refreshed even when nothing was removed.
			PWClassObject.Get(RelatedClass, rid).Refresh();
		}
		
		/// <summary>
		/// Create relation between class instances (will reverse relate)
		/// </summary>
		/// <param name="id">Id of initiator, mandatory</param>
		/// <param name="rid">Id of receiver, mandatory</param>
		/// <param name="cdate">CreatedDate of the relation</param>
		/// <param name="ddate">DeletedDate of the relation</param>
		public void Relate(int id, int rid, DateTime cdate, DateTime ddate) {

			lock (pairLock)
			lock (this) {
				// Both sides get the same dates. Unlike the unrelate methods, ReverseRelation must
				// not be null here.
				_relate(id, rid, cdate, ddate);
				
				lock (ReverseRelation)
					ReverseRelation._relate(rid, id, cdate, ddate);
			}
		}
		
		/// <summary>
		/// Remove relation between class instances (will reverse unrelate)
		/// </summary>
		/// <param name="id">Id of initiator, mandatory</param>
		/// <param name="rid">Id of receiver, mandatory</param>
		public void Unrelate(int id, int rid) {

			lock (pairLock)
			lock (this) {
				_unrelate(id, rid);
				
				if (ReverseRelation!=null)
					lock (ReverseRelation) 
						ReverseRelation._unrelate(rid, id);
			}
		}

		
		/// <summary>
		/// Remove all relations from one initiator
		/// </summary>
		/// <param name="id">Id of initiator, mandatory</param>
		public void UnrelateAll(int id) {

			lock (pairLock)
			lock (this) {
				_unrelate(id);
				
				if (ReverseRelation!=null)
					lock (ReverseRelation) 
						ReverseRelation._unrelateRelated(id);
			}

		}
		
		/// <summary>
		/// Remove all relations to one receiver
		/// </summary>
		/// <param name="rid">Id of receiver, mandatory</param>
		public void UnrelateRelated(int rid) {
			
			lock (pairLock)
			lock (this) {
				_unrelateRelated(rid);
				
				if (ReverseRelation!=null)
					lock (ReverseRelation) 
						ReverseRelation._unrelate(rid);
			}

		}

		public List<Related> GetRelated(int id) {
			if (!HasRelations(id)) return new List<Related>(0);
			// Returns the stored list itself, not a copy. With no relations a new empty list is
			// returned.
			return Relations[id];
		}
		
		public List<int> GetRelatedIds(int id) {
			List<Related> related;
			List<int> ids;
			// Ids are copied under the lock, so callers get a snapshot.
			lock (this) {
				related=GetRelated(id);
				ids=new List<int>(related.Count);
				if (HasRelations(id))
					foreach (Related rd in related) ids.Add(rd.id);
			}
			return ids;
		}
		
		internal class Link {
			internal Relation Relation;
			internal int      Id;
			internal int      RelatedId;
			internal DateTime CreatedDate;
			internal DateTime DeletedDate;
			
			internal Link(Relation rel, Hashtable row) {
			    Relation    = rel;
				// Both id columns and both dates must be present with these types, or the casts
				// throw.
				Id          =(int)row[rel.ColName];
				RelatedId   =(int)row[rel.RelatedColName];
				CreatedDate =(DateTime)row["CreatedDate"];
				DeletedDate =(DateTime)row["DeletedDate"];
			}
		}
		
	
	}
}
