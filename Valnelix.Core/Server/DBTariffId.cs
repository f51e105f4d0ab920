namespace Valnelix.Core.Server
{
	public class DBTariffId : DBObjectId
	{
		public DBTariffId(int id, string name) : base(id, name)
		{
		}

		public override Valnelix.Dal.PWClassObject DBObject
		{
			get
			{
				// Fetches the tariff record for _id again on each read; nothing is cached here.
				return Valnelix.Dal.PWTariff.Get(_id);
			}
		}

		public override PteDBObject NewPteObject
		{
			get
			{
				// Builds a new PteTariff around this id on every read.
				return new PteTariff((DBObjectId)this);
			}
		}
	}
}
