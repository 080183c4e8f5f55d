#region Using


#endregion

public delegate void CTRefereeCall();
