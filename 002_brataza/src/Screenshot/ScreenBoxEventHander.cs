namespace brataza.Screenshot
{
    /// <summary>
    /// 박스 생성 이벤트
    /// </summary>
    public delegate void ScreenBoxEventHander(object sender, params object[] args);
}
