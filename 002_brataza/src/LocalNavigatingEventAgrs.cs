namespace brataza {
	
	public	class	LocalNavigatingEventAgrs : System.EventArgs {
		
		public string LocalUri { get; set; }
	}
}
