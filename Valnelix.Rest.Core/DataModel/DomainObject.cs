/*
 * Holds an XML-serialized record keyed by a string id, with creation, modification and deletion
 * timestamps and a list of rules. Each rule's element name picks its concrete rule type. The
 * timestamps are stored as raw strings for the serializer and exposed through nullable DateTime
 * wrappers that parse on read and write round-trip text on set. Equality, ordering and hashing all
 * go through Id alone, so two records with the same Id match whatever their other fields hold.
 */
namespace Valnelix.Rest.Core.DataModel
{
	[global::System.Serializable()]
	[global::System.Xml.Serialization.XmlType("domain_object")]
	[global::System.Xml.Serialization.XmlRoot("domain_object")]
	public class DomainObject : global::System.ICloneable, global::System.IComparable, global::System.IComparable<DomainObject>, global::System.IDisposable, global::System.IEquatable<DomainObject>
	{
		[global::System.Xml.Serialization.XmlAttribute("id")]
		public string Id {get;set;}
		
		/// <summary>
		/// Raw serialized text behind CreatedDate; the XmlIgnore wrappers below are the typed view
		/// of these three string fields.
		/// </summary>
		[global::System.Xml.Serialization.XmlElement("created_date")]
		public string _CreatedDate {get;set;}
		[global::System.Xml.Serialization.XmlElement("modified_date")]
		public string _ModifiedDate {get;set;}
		[global::System.Xml.Serialization.XmlElement("deleted_date")]
		public string _DeletedDate {get;set;}
		
		[global::System.Xml.Serialization.XmlIgnore]
		public global::System.DateTime? CreatedDate {
			get {
				// Empty text yields null; any other text that DateTime.Parse cannot read throws a
				// FormatException.
				if(!string.IsNullOrEmpty(_CreatedDate))
					return global::System.DateTime.Parse(_CreatedDate);
				return null;
			}
			set {
				if(!value.HasValue)
					_CreatedDate = null;
				else
					_CreatedDate = value.Value.ToString("o");
			}
		}
		
		[global::System.Xml.Serialization.XmlIgnore]
		public global::System.DateTime? ModifiedDate {
			get {
				global::System.DateTime parsedDate;
				// Unlike the created and deleted getters, unparseable text returns null here
				// instead of throwing.
				if(!string.IsNullOrEmpty(_ModifiedDate) && global::System.DateTime.TryParse(_ModifiedDate, out parsedDate))
					return parsedDate;
				return null;
			}
			set {
				if(!value.HasValue)
					_ModifiedDate = null;
				else
					_ModifiedDate = value.Value.ToString("o");
			}
		}
		
		[global::System.Xml.Serialization.XmlIgnore]
		public global::System.DateTime? DeletedDate {
			get {
				if(!string.IsNullOrEmpty(_DeletedDate))
					return global::System.DateTime.Parse(_DeletedDate);
				return null;
			}
			set {
				if(!value.HasValue)
					_DeletedDate = null;
				else
					_DeletedDate = value.Value.ToString("o");
			}
		}
		
		[global::System.Xml.Serialization.XmlArray("rules")]
		[global::System.Xml.Serialization.XmlArrayItem(ElementName="rule", Type = typeof(Valnelix.Rest.Core.DataModel.Rules.Rule))]
		[global::System.Xml.Serialization.XmlArrayItem(ElementName="thermo_rule", Type = typeof(Valnelix.Rest.Core.DataModel.Rules.ThermoRule))]
		[global::System.Xml.Serialization.XmlArrayItem(ElementName="schedule_rule", Type = typeof(Valnelix.Rest.Core.DataModel.Rules.ScheduleRule))]
		[global::System.Xml.Serialization.XmlArrayItem(ElementName="hygro_rule", Type = typeof(Valnelix.Rest.Core.DataModel.Rules.HygroRule))]
		[global::System.Xml.Serialization.XmlArrayItem(ElementName="motion_rule", Type = typeof(Valnelix.Rest.Core.DataModel.Rules.MotionRule))]
		[global::System.Xml.Serialization.XmlArrayItem(ElementName="switch_rule", Type = typeof(Valnelix.Rest.Core.DataModel.Rules.SwitchRule))]
		public Valnelix.Rest.Core.DataModel.Rules.RuleCollection Rules {get;set;}
#region Clone Implementation
		public object Clone()
		{
			// Shallow copy: the clone shares the same RuleCollection instance, so edits to its
			// rules show in both objects.
			return MemberwiseClone();
		}
#endregion
#region IComparable Implementation
		public int CompareTo(object other)
		{
			// A null argument or one that is not a DomainObject compares as equal (0) instead of
			// throwing.
			if (other == null)
			    return 0;
			
			if (!(other is DomainObject))
			    return 0;
			
			return CompareTo(other as DomainObject);
		}
		
		public int CompareTo(DomainObject other)
		{
			if (other == null)
			    return 0;
			
			// A null Id always reports 0; a non-null Id against a null other.Id gives a positive
			// result from string.CompareTo.
			if (this.Id == null)
				return 0;
			
			return this.Id.CompareTo(other.Id);
		}
#endregion
#region IDisposable Implementation
		[global::System.Xml.Serialization.XmlIgnore]
		public bool Disposed {get;internal set;}
		public void Dispose()
		{
			Dispose(true);
			
		    // This object will be cleaned up by the Dispose method.
		    // Therefore, you should call GC.SupressFinalize to
		    // take this object off the finalization queue
		    // and prevent finalization code for this object
		    // from executing a second time.
		    global::System.GC.SuppressFinalize(this);
		}
		
		/// <summary>
		/// No resources are held here; the first call sets Disposed and later calls return early.
		/// </summary>
		protected virtual void Dispose(bool disposing)  
		{  
			if(Disposed)
				return;
			
			Disposed = true;
		}

#endregion
#region IEquatAble<DomainObject> Implementation
		public override int GetHashCode()
		{
			// Agrees with Equals: equal Ids give equal hashes, and every null-Id object hashes to
			// 0.
			if (Id != null)
				return Id.GetHashCode();
			return 0;
		}
		public override bool Equals(object obj)
		{
			if(!(obj is DomainObject))
				return false;
			
			return Equals(obj as DomainObject);
		}
		
		public bool Equals(DomainObject other)
		{
			if (other == null)
	        	return false;
	        
	        // Two objects whose Ids are both null count as equal.
	        if (Id != null)
	        	return Id.Equals(other.Id);
	    	else 
	    		return other.Id == null;
		}
		
		/// <summary>
		/// Compares Ids under the given rule, e.g. OrdinalIgnoreCase makes "A1" equal "a1".
		/// </summary>
		public bool Equals(DomainObject other, global::System.StringComparison comparisonType)
		{
			if (other == null)
	        	return false;
	        
	        if (Id != null)
	        	return Id.Equals(other.Id, comparisonType);
	    	else 
	    		return other.Id == null;
		}
#endregion
	}
}
