INSERT OR REPLACE INTO JZ_SJJC (ID, JCXM, JCSM, IsCheck, JCRZ, JCZT, JCTS, JCSJ) VALUES ('1', '凭证借贷平衡检查', '检查每张凭证的借方金额合计与贷方金额合计是否相等', 1, '', '', '', '')
INSERT OR REPLACE INTO JZ_SJJC (ID, JCXM, JCSM, IsCheck, JCRZ, JCZT, JCTS, JCSJ) VALUES ('2', '序时账与余额表核对', '按科目核对序时账本期发生额与余额表本期发生额是否一致', 1, '', '', '', '')
